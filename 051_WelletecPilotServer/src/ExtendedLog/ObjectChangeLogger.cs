/*
 * Records each changeset as one protobuf-serialized LogEvent in the database's extended log.
 * LogAsync fetches the current cached copy of every changed object and bundles it with the author,
 * the changeset, any exception and the duration. It then hands the bytes to LogWriter, which
 * stores them on its own thread.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.ExtendedLog
{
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

        public async Task LogAsync(DChangesetData changesetData, Exception exception, IDatabase database, INPerson person, TimeSpan duration)
        {
            var storedObjects = new List<DObject>();
            foreach (var change in changesetData.Changes)
            {
                // Lookups run one at a time in change order. Objects missing from the cache are
                // left out, so StoredObjects can be shorter than Changes.
                var obj = await database.CachingLayer.GetObjectAsync(change.New.Id);
                if (obj != null)
                    storedObjects.Add(obj);
            }

            // Taken after the lookups, in local time, and stored as the row's start value.
            var now = DateTime.Now;
            var ev = new LogEvent
            {
                PersonId = person.Id,
                PositionId = person.Positions.First(),
                ChangesetData = changesetData,
                StoredObjects = storedObjects,
                ExceptionMessage = exception?.Message,
                ExceptionCallStack = exception?.StackTrace,
                Duration = duration
            };
            using (var ms = new MemoryStream())
            {
                ProtoSerializer.Serialize(ms, ev);
                // Write only queues the row, so LogAsync can finish before the row reaches the
                // file.
                _writer.Write(now, ms.ToArray());
            }
        }
    }

    /// <summary>
    /// The ProtoMember numbers fix the stored format. Renumbering them would make existing log rows
    /// read back into the wrong properties.
    /// </summary>
    [ProtoContract]
    public class LogEvent
    {
        [ProtoMember(1)]
        public int PersonId { get; set; }

        [ProtoMember(2)]
        public int PositionId { get; set; }

        [ProtoMember(3)]
        public DChangesetData ChangesetData { get; set; }

        [ProtoMember(4)]
        public List<DObject> StoredObjects { get; set; }

        [ProtoMember(5)]
        public string ExceptionMessage { get; set; }

        [ProtoMember(6)]
        public string ExceptionCallStack { get; set; }

        [ProtoMember(7)]
        public TimeSpan Duration { get; set; }
    }
}
