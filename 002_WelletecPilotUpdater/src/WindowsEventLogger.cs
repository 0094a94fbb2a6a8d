/*
 * Maps Windows event-log entry types onto log4net levels and writes messages through a log4net
 * logger. Error maps to Error, FailureAudit to Fatal, Information and SuccessAudit to Info, and
 * Warning to Warn. Any other value is dropped silently. The second overload applies the same
 * mapping and also hands the exception to log4net.
 */
using System;
using System.Diagnostics;
using Welletec.Pilot.Updater.Interface;
using log4net;

namespace Welletec.Pilot.Updater
{
    class WindowsEventLogger : IWindowsLogger
    {
        /// <summary>
        /// The logger is obtained for PilotUpdaterController, not for this class, so entries appear
        /// under that logger name and follow its level and appender settings.
        /// </summary>
        private readonly ILog _logger = LogManager.GetLogger(typeof(PilotUpdaterController));

        public void WriteLog(string message, EventLogEntryType type)
        {
            switch (type)
            {
                case EventLogEntryType.Error:
                    {
                        _logger.Error(message);
                        break;
                    }
                case EventLogEntryType.FailureAudit:
                    {
                        _logger.Fatal(message);
                        break;
                    }
                case EventLogEntryType.Information:
                    {
                        _logger.Info(message);
                        break;
                    }
                case EventLogEntryType.SuccessAudit:
                    {
                        _logger.Info(message);
                        break;
                    }
                case EventLogEntryType.Warning:
                    {
                        _logger.Warn(message);
                        break;
                    }
                // Values outside the five named members, such as an integer cast to the enum, log
                // nothing and raise no error.
                default:
                    break;
            }
        }

        /// <summary>
        /// Uses the same mapping as the overload above, with the exception passed alongside the
        /// message so log4net can record its details.
        /// </summary>
        public void WriteLog(string message, EventLogEntryType type, Exception exception)
        {
            switch (type)
            {
                case EventLogEntryType.Error:
                    {
                        _logger.Error(message, exception);
                        break;
                    }
                case EventLogEntryType.FailureAudit:
                    {
                        _logger.Fatal(message, exception);
                        break;
                    }
                case EventLogEntryType.Information:
                    {
                        _logger.Info(message, exception);
                        break;
                    }
                case EventLogEntryType.SuccessAudit:
                    {
                        _logger.Info(message, exception);
                        break;
                    }
                case EventLogEntryType.Warning:
                    {
                        _logger.Warn(message, exception);
                        break;
                    }
                default:
                    break;
            }
        }
    }
}
