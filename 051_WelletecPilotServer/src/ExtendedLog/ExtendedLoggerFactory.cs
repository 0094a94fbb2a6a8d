/*
 * Chooses the logger implementations for a server from two configuration switches. Object change
 * logging either writes to a SQLite file per database through ObjectChangeLogger or goes to
 * DummyObjectChangeLogger. Automation logging either goes to a log4net logger or to
 * AutomationLoggerAdapter.
 */
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.Common;
using Welletec.Pilot.Server.Core;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Filter;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace Welletec.Pilot.Server.ExtendedLog
{
    public class ExtendedLoggerFactory : IExtendedLoggerFactory
    {
        /// <summary>
        /// Both switches are read once in the constructor, so a configuration change takes effect
        /// only in a newly built factory.
        /// </summary>
        private readonly bool _extendedLog;
        private readonly bool _automationLog;

        public ExtendedLoggerFactory(IDatabasesConfiguration configuration)
        {
            _extendedLog = configuration.Configuration.IsExtendedLoggingEnabled;
            _automationLog = configuration.IsAutomationLoggingEnabled;
        }

        public IObjectChangeLogger CreateObjectChangeLogger(Guid dbId)
        {
            if (_extendedLog)
            {
                // Each database gets one file named by its id, e.g. "<dbId>.extlog" in the server
                // logs directory. The caller owns the returned logger and must dispose it to close
                // that file.
                var logFilePath = Path.Combine(SpecialDirectoryProvider.ServerLogsDirectory, $"{dbId}.extlog");
                return new ObjectChangeLogger(logFilePath);
            }
            return new DummyObjectChangeLogger();
        }

        public IAutomationLogger CreateAutomationLogger()
        {
            if (_automationLog)
                return new AutomationLogger(LogManager.GetLogger(Assembly.GetExecutingAssembly(), "AutomationLog"));
            return new AutomationLoggerAdapter();
        }
    }
}
