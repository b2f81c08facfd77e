/*
 * Runs each monitored task under a Redis distributed lock keyed by the service's type name plus
 * the task identifier, so that only one client holding that lock executes it at a time. The
 * constructor connects once to a single Redis endpoint and builds the lock factory that every
 * later lock attempt reuses. Lock attempts loop with short random pauses until one succeeds, and
 * then the task runs while the lock is held.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading;
using Microsoft.Extensions.Logging;
using RedLockNet;
using RedLockNet.SERedis;
using RedLockNet.SERedis.Configuration;
using StackExchange.Redis;
using QuaraNo.Common.MessageBroker.Redis;

namespace QuaraNo.Cms.MonitorExecution.Redis
{
    /// <summary>
    /// Redis implementation of the execution monitoring.
    /// A distributed Redis lock makes sure a task is only executed by one client at a time.
    /// </summary>
    public class CmsExecutionMonitoringRedisService : CmsExecutionMonitoringBase
    {
        protected readonly RedisMessageBrokerSettings Settings;
        protected readonly RedLockFactory _redlockFactory;

        public CmsExecutionMonitoringRedisService(ICmsMonitorLogger monitorLogger,
            ILogger<CmsExecutionMonitoringService> logger,
            RedisMessageBrokerSettings settings) : base(monitorLogger, logger)
        {
            Settings = settings;
            // Unset settings fall back to a 5000 ms connect timeout, no abort on connect failure
            // and no SSL; the connection is opened synchronously here, during construction.
            var configurationOptions = new ConfigurationOptions();
            configurationOptions.EndPoints.Add($"{settings.Hostname}:{settings.Port}");
            configurationOptions.AbortOnConnectFail = settings.AbortOnConnectFail.GetValueOrDefault();
            configurationOptions.ConnectTimeout = settings.ConnectTimeout ?? 5000;
            configurationOptions.Ssl = settings.SSL.GetValueOrDefault();

            var redis = ConnectionMultiplexer.Connect(configurationOptions);
            var multiplexers = new List<RedLockMultiplexer>
            {
                redis
            };
            // Also possile to pass in a list of ConnectionMultiplexers, if the user uses servers on different
            // machines
            _redlockFactory = RedLockFactory.Create(multiplexers);
        }

        /// <summary>
        /// Turns eight random non-zero bytes into a double and folds its absolute value into [min,
        /// max); a non-finite value yields 0 instead.
        /// </summary>
        protected virtual double RandomDouble(double min, double max)
        {
            if (min < 0 || max < 0) throw new ArgumentException("Min and max are not allowed to be negative");
            var rndGenerator = RandomNumberGenerator.Create();
            var bytes = new byte[8];
            rndGenerator.GetNonZeroBytes(bytes);
            var result = Math.Abs(BitConverter.ToDouble(bytes));
            if (!double.IsFinite(result)) return 0;
            // For min 0.0001 and max 15, the remainder modulo 14.9999 puts the result in [0.0001,
            // 15).
            return min + (result % (max - min));
        }

        protected virtual string ClientID()
        {
            return Settings.ClientID ?? Environment.MachineName;
        }

        /// <summary>
        /// The channel is the normalized type name combined with the execution identifier.
        /// </summary>
        /// <param name="identifier"></param>
        /// <returns></returns>
        protected virtual string GetChannel(string identifier)
        {
            // Dots in the type name become underscores, so a name A.B.C with identifier x gives
            // A_B_C_x.
            return $"{GetType().NormalizeFieldType().FullName!.Replace(".", "_")}_{identifier}";
        }

        protected override void AquireLockAndExecute(CmsMonitorExecutionTask task)
        {
            var channel = GetChannel(task.Settings.Identifier);
            while (true)
            {
                // A held lock expires after 30 seconds; each CreateLock call waits up to 10 ms,
                // retrying at the random delay.
                var expiry = TimeSpan.FromSeconds(30);
                var retryDelay = TimeSpan.FromMilliseconds(RandomDouble(0.0001f, 15));
                using (var redisLock = _redlockFactory.CreateLock(channel, expiry, TimeSpan.FromMilliseconds(10),
                           retryDelay))
                {
                    if (redisLock.IsAcquired)
                    {
                        // Do stuff
                        HandleExecute(task, MonitorLogger);
                        break;
                    }
                    // Sleeps for a random 0.0001 to 15 ms before retrying, after this failed lock
                    // is disposed.
                    Thread.Sleep(TimeSpan.FromMilliseconds(RandomDouble(0.0001f, 15)));
                }
            }
        }
    }
}
