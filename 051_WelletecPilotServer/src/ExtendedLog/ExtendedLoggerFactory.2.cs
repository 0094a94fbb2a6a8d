/*
 * Chooses, from two flags read once from the database configuration, between real and no-op
 * loggers, so callers can log without checking whether logging is on. ObjectChangeLogger turns
 * each changeset into a LogEvent, serializes it with protobuf and hands the bytes to a LogWriter,
 * which stores them in a SQLite file per database. DummyObjectChangeLogger does nothing.
 * Automation logging goes either to a named log4net logger or to AutomationLoggerAdapter.
 */
using System;
using System.IO;
using Welletec.Pilot.Common;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.Server.Core;
using log4net;
using System.Reflection;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.ExtendedLog
{
    /// <summary>
    /// Фабрика для создания рассширенного лога или пустого,
    /// нужна чтобы избежать проверок где используется расширенный лог
    /// </summary>
    public class ExtendedLoggerFactory : IExtendedLoggerFactory
    {
        private readonly bool _extendedLog;
        private readonly bool _automationLog;

        /// <summary>
        /// The flags are copied here, so later changes to the configuration do not switch the
        /// loggers this instance creates.
        /// </summary>
        public ExtendedLoggerFactory(IDatabasesConfiguration configuration)
        {
            _extendedLog = configuration.Configuration.IsExtendedLoggingEnabled;
            _automationLog = configuration.IsAutomationLoggingEnabled;
        }

        /// <summary>
        /// With the flag on, each call opens a new writer on
        /// ServerLogsDirectory/&lt;dbId&gt;.extlog, and the caller owns it and must dispose it.
        /// </summary>
        public IObjectChangeLogger CreateObjectChangeLogger(Guid dbId)
        {
            if (_extendedLog)
                return new ObjectChangeLogger(Path.Combine(SpecialDirectoryProvider.ServerLogsDirectory, $"{dbId}.extlog"));
            
            return new DummyObjectChangeLogger();
        }

        public IAutomationLogger CreateAutomationLogger()
        {
            // The log4net logger is looked up by the name AutomationLog in the repository of the
            // executing assembly.
            return _automationLog ? new AutomationLogger(LogManager.GetLogger(Assembly.GetExecutingAssembly(), "AutomationLog")) : new AutomationLoggerAdapter();                    
        }
    }    

    public class DummyObjectChangeLogger : IObjectChangeLogger
    {
        public Task LogAsync(DChangesetData changesetData, Exception exception, IDatabase database, INPerson person, TimeSpan duration)
        {
            return Task.CompletedTask;
        }

        public void Dispose()
        {
        }
    }

    public class ObjectChangeLogger : IObjectChangeLogger
    {
        private readonly LogWriter _writer;

        public ObjectChangeLogger(string logFilePath)
        {
            _writer = new LogWriter(logFilePath);
        }

        public void Dispose()
        {
            _writer.Dispose();
        }

        /// <summary>
        /// Returns once the bytes are queued, and the SQLite insert happens later on the LogWriter
        /// queue thread.
        /// </summary>
        public async Task LogAsync(DChangesetData changesetData, Exception exception, IDatabase database,  INPerson person, TimeSpan duration)
        {
            var storedObjects = new List<DObject>();
            foreach (var change in changesetData.Changes)
            {
                // Each change is looked up by its new id, and ids with no stored object are
                // skipped, so StoredObjects can be shorter than Changes.
                var stored = await database.CachingLayer.GetObjectAsync(change.New.Id);
                if (stored != null)
                    storedObjects.Add(stored);
            }

            // Taken after the lookups, and its ticks become the start column of the row.
            var start = DateTime.Now;
            // First() throws when the person has no positions, and a null exception leaves both
            // exception fields null.
            var logEvent = new LogEvent
            {
                PersonId = person.Id,
                PositionId = person.Positions.First(),
                ChangesetData = changesetData,
                StoredObjects = storedObjects,
                ExceptionMessage = exception?.Message,
                ExceptionCallStack = exception?.StackTrace,
                Duration = duration
            };
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, logEvent);
                _writer.Write(start, stream.ToArray());
            }
        }


    }
}
