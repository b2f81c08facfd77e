/*
 * Runs a task between a start report and an end report to a monitor logger. Execute hands the task
 * to the abstract AquireLockAndExecute that subclasses supply, and HandleExecute does the run
 * itself.
 */
using System;
using Microsoft.Extensions.Logging;

namespace QuaraNo.Cms.MonitorExecution
{
    /// <summary>Executes a task and reports it to the monitor logger.</summary>
    public abstract class CmsExecutionMonitoringBase
    {
        protected readonly ICmsMonitorLogger MonitorLogger;
        protected readonly ILogger Logger;

        protected CmsExecutionMonitoringBase(ICmsMonitorLogger monitorLogger, ILogger logger)
        {
            MonitorLogger = monitorLogger;
            Logger = logger;
        }

        public void Execute(CmsMonitorExecutionTask task)
        {
            AquireLockAndExecute(task);
        }

        protected abstract void AquireLockAndExecute(CmsMonitorExecutionTask task);

        /// <summary>
        /// Any exception from the action is caught, logged and passed to LogEnd, never rethrown, so
        /// Execute returns normally for a failing task. LogEnd gets null on success. If LogStart
        /// throws, the action does not run and LogEnd is not called.
        /// </summary>
        protected void HandleExecute(CmsMonitorExecutionTask task, ICmsMonitorLogger monitorLogger)
        {
            monitorLogger.LogStart(task);
            Exception? exception = null;
            try
            {
                task.Action();
            }
            catch (Exception e)
            {
                exception = e;
                // Errors go to the Logger field, while the reports go to the monitorLogger
                // argument, which need not be the MonitorLogger field.
                Logger.LogError(e, "Task {Identifier} failed", task.Settings.Identifier);
            }
            monitorLogger.LogEnd(task, exception);
        }
    }

    /// <summary>Logger category of the execution monitoring.</summary>
    public class CmsExecutionMonitoringService
    {
    }
}
