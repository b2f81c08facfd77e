/*
 * Runs one monitored task that sleeps two seconds through the Redis monitoring service with
 * default connection settings, printing its start and end to the console. The identifier comes
 * from the first command-line argument, or is "example" when none is given.
 */
#:project ../src/Managed/QuaraNo.Cms.Core.MonitorExecution.Redis
using Microsoft.Extensions.Logging.Abstractions;
using QuaraNo.Cms.MonitorExecution;
using QuaraNo.Cms.MonitorExecution.Redis;

new CmsExecutionMonitoringRedisService(new ConsoleMonitorLogger(), NullLogger<CmsExecutionMonitoringService>.Instance, new())
    .Execute(new CmsMonitorExecutionTask { Action = () => Thread.Sleep(2000), Settings = { Identifier = args.Length > 0 ? args[0] : "example" } });

/// <summary>Prints each execution to the console.</summary>
class ConsoleMonitorLogger : ICmsMonitorLogger
{
    public void LogStart(CmsMonitorExecutionTask task)
    {
        // The interpolation of the identifier gives an empty text when it was never set.
        Console.WriteLine($"started {task.Settings.Identifier}");
    }

    public void LogEnd(CmsMonitorExecutionTask task, Exception? exception)
    {
        // On success the exception is null, so the line ends after the identifier.
        Console.WriteLine($"ended {task.Settings.Identifier} {exception?.Message}");
    }
}
