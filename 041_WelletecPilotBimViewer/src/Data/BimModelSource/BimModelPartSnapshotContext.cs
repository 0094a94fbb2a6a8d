/*
 * Holds what one snapshot of a model part needs: its file versions and a database reader over
 * them, plus a creation time. The With methods set a member and return the same instance, so they
 * can be chained. The snapshot id and date range come from the version list. IsReady follows the
 * reader alone, and DestroyReader turns it back to false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;

namespace Welletec.Pilot.BimViewer.Data.BimModelSource
{
    public class BimModelPartSnapshotContext
    {
        public List<FileVersion> Versions { get; private set; }

        public IModelPartDatabaseReader Reader { get; private set; }

        public DateRange Range
        {
            // The start comes from the first element and the end from the last, so the list order
            // sets the range. First throws InvalidOperationException on an empty list.
            get { return new DateRange(Versions.First().File.Created, Versions.Last().File.Created); }
        }

        public bool IsReady
        {
            get { return Reader != null; }
        }
        
        public Guid SnapshotId
        {
            // An empty list yields Guid.Empty instead of throwing.
            get { return Versions.FirstOrDefault()?.File.Id ?? Guid.Empty; }
        }

        public DateTime SnapshotCreated { get; private set; }

        /// <summary>
        /// Disposes and then clears the reader, so IsReady reads false afterwards and a second call
        /// does nothing.
        /// </summary>
        public void DestroyReader()
        {
            Reader?.Dispose();
            Reader = null;
        }

        public BimModelPartSnapshotContext WithVersions(List<FileVersion> versions)
        {
            Versions = versions;
            return this;
        }

        public BimModelPartSnapshotContext WithReader(IModelPartDatabaseReader reader)
        {
            Reader = reader;
            return this;
        }

        public BimModelPartSnapshotContext WithCreated(DateTime time)
        {
            SnapshotCreated = time;
            return this;
        }
    }
}
