/*
 * Copies the snapshot's values and wraps each of its files in an NFile. Those NFiles clone again,
 * so nothing here shares state with the source.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Immutable set of file versions taken from a DFilesSnapshot.
    /// </summary>
    public class NFilesSnapshot : INFilesSnapshot
    {
        private readonly ReadOnlyCollection<INFile> _files;

        public NFilesSnapshot(DFilesSnapshot source)
        {
            Created = source.Created;
            CreatorId = source.CreatorId;
            Reason = source.Reason;
            IsDeleted = source.IsDeleted;
            // A null Files list gives an empty collection.
            _files = new ReadOnlyCollection<INFile>(
                (source.Files ?? new List<DFile>()).Select(f => (INFile)new NFile(f)).ToList());
        }

        public DateTime Created { get; }
        public int CreatorId { get; }
        public string Reason { get; }
        public bool IsDeleted { get; }
        public IReadOnlyList<INFile> Files => _files;

        /// <summary>
        /// Overwrites the snapshot's fields and replaces its files with copies of these.
        /// </summary>
        public void AssignTo(DFilesSnapshot snapshot)
        {
            snapshot.Created = Created;
            snapshot.CreatorId = CreatorId;
            snapshot.Reason = Reason;
            snapshot.IsDeleted = IsDeleted;
            // The target's Files list must exist. Its previous contents are dropped, and each file
            // is cloned so the target owns its copies.
            snapshot.Files.Clear();
            snapshot.Files.AddRange(_files.Select(f => f.Clone()));
        }

        /// <summary>
        /// Unlike the other wrappers, this Dto builds a new snapshot on every call through Clone.
        /// </summary>
        public DFilesSnapshot Dto => Clone();

        public DFilesSnapshot Clone()
        {
            var snapshot = new DFilesSnapshot();
            AssignTo(snapshot);
            return snapshot;
        }
    }
}
