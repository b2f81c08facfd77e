/*
 * Tests the Redis monitoring service against a live server on localhost:6379. The test class is
 * its own monitor logger and records "start" and "end <message>" in a list, which each test
 * compares with the expected order.
 */
using Microsoft.Extensions.Logging.Abstractions;
using QuaraNo.Common.MessageBroker.Redis;
using StackExchange.Redis;
using Xunit;

namespace QuaraNo.Cms.MonitorExecution.Redis.Tests
{
    /// <summary>Tests against Redis on localhost:6379.</summary>
    public class CmsExecutionMonitoringRedisServiceTests : ICmsMonitorLogger
    {
        /// <summary>
        /// The list is locked because Parallel.Invoke reports from two threads at once. xUnit
        /// builds a new instance for each test, so every test starts with an empty list.
        /// </summary>
        private readonly List<string> _records = new();

        void ICmsMonitorLogger.LogStart(CmsMonitorExecutionTask task)
        {
            lock (_records) _records.Add("start");
        }

        void ICmsMonitorLogger.LogEnd(CmsMonitorExecutionTask task, Exception exception)
        {
            // A null exception gives "end " with a trailing space, which the assertions expect.
            lock (_records) _records.Add($"end {exception?.Message}");
        }

        private CmsExecutionMonitoringRedisService CreateService(RedisMessageBrokerSettings settings)
        {
            return new CmsExecutionMonitoringRedisService(this, NullLogger<CmsExecutionMonitoringService>.Instance, settings);
        }

        [Fact]
        public void ClientsExecuteOneTaskInTurn()
        {
            var first = CreateService(new());
            var second = CreateService(new());
            // A fresh GUID identifier keeps this run apart from tasks of earlier runs on the same
            // server.
            var task = new CmsMonitorExecutionTask { Action = () => Thread.Sleep(2000), Settings = { Identifier = $"{Guid.NewGuid()}" } };
            Parallel.Invoke(() => first.Execute(task), () => second.Execute(task));

            // Overlapping runs would record start, start, end, end. This order requires the second
            // client to start only after the first one ended.
            Assert.Equal(new[] { "start", "end ", "start", "end " }, _records);
        }

        [Fact]
        public void FailingTaskIsReportedWithItsException()
        {
            var task = new CmsMonitorExecutionTask { Action = () => throw new Exception("broken"), Settings = { Identifier = "failing" } };
            // Execute returns normally here because HandleExecute catches the exception.
            CreateService(new()).Execute(task);

            Assert.Equal(new[] { "start", "end broken" }, _records);
        }

        [Fact]
        public void UnreachableServerThrowsWhenAbortOnConnectFail()
        {
            // Port 1 has no server, and the constructor itself throws, before any task runs.
            Assert.Throws<RedisConnectionException>(() => CreateService(new() { AbortOnConnectFail = true, Port = 1 }));
        }
    }
}
