using System;

namespace QuaraNo.Cms.MonitorExecution
{
    /// <summary>A task whose execution is monitored.</summary>
    public class CmsMonitorExecutionTask
    {
        /// <summary>
        /// Settings has no setter, so initializers fill it in place as "Settings = { Identifier =
        /// ... }".
        /// </summary>
        public CmsMonitorExecutionSettings Settings { get; } = new();
        /// <summary>
        /// Required, so an object initializer must set Action.
        /// </summary>
        public required Action Action { get; set; }
    }

    /// <summary>Settings of a monitored task.</summary>
    public class CmsMonitorExecutionSettings
    {
        public string Identifier { get; set; } = "";
    }

    /// <summary>Reports each execution of a monitored task.</summary>
    public interface ICmsMonitorLogger
    {
        void LogStart(CmsMonitorExecutionTask task);
        void LogEnd(CmsMonitorExecutionTask task, Exception? exception);
    }
}
