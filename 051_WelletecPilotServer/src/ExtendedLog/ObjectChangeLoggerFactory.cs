using System;
using System.IO;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server.ExtendedLog
{
    public interface IObjectChangeLoggerFactory
    {
        IObjectChangeLogger Create(Guid dbId);
    }

    public class ObjectChangeLoggerFactory : IObjectChangeLoggerFactory
    {
        private readonly bool _extendedLog;

        public ObjectChangeLoggerFactory(bool extendedLog)
        {
            _extendedLog = extendedLog;
        }

        public IObjectChangeLogger Create(Guid dbId)
        {
            if (_extendedLog)
            {
                // The file name uses the Guid's default hyphenated form, so each database id gets
                // its own ".extlog" file.
                return new ObjectChangeLogger(Path.Combine(SpecialDirectoryProvider.ServerLogsDirectory, $"{dbId}.extlog"));
            }
            else
            {
                // Each call returns a new instance.
                return new DummyObjectChangeLogger();
            }
        }
    }
}
