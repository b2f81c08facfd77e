/*
 * Holds the Redis host, port and optional connection flags. The defaults point at localhost:6379,
 * and the nullable members stay null unless set.
 */
namespace QuaraNo.Common.MessageBroker.Redis
{
    /// <summary>Redis connection settings.</summary>
    public class RedisMessageBrokerSettings
    {
        public string Hostname { get; set; } = "localhost";
        public int Port { get; set; } = 6379;
        /// <summary>
        /// The tests expect creating the service to throw RedisConnectionException when this is
        /// true and no server answers.
        /// </summary>
        public bool? AbortOnConnectFail { get; set; }
        public int? ConnectTimeout { get; set; }
        public bool? SSL { get; set; }
        public string? ClientID { get; set; }
    }
}
