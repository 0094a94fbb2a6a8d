/*
 * Turns upload activity into a running (uploaded, total) byte count for a data provider listener.
 * Each new changeset adds the size of its new files to its remaining count and to the total.
 * Uploaded bytes reduce the remaining count, and removing a changeset drops its entry. After each
 * step InvalidateProgress reports the total minus what remains, and the total resets to zero once
 * nothing is pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    class UploadProgressListener : IUploadProgressListener
    {
        private readonly object _lock = new object();
        private readonly NullableDataProviderListener _dataProviderListener = new NullableDataProviderListener();
        private readonly Dictionary<Guid, long> _toUpload = new Dictionary<Guid, long>();
        private long _total;

        public IDataProviderListener DataProviderListener
        {
            get { return _dataProviderListener.Listener; }
            set { _dataProviderListener.Listener = value; }
        }

        public void OnChangesetAdded(INChangesetData changeset)
        {
            // Changesets without new file bytes are never tracked, so they do not affect the
            // total.
            var size = CalculateNewFilesSize(changeset);
            if (size <= 0)
                return;
            // The same check is repeated inside the lock, so a changeset added twice at the same
            // time is counted only once.
            if(_toUpload.ContainsKey(changeset.Identity))
                return;
            lock (_lock)
            {
                if (_toUpload.ContainsKey(changeset.Identity))
                    return;
                _toUpload[changeset.Identity] = size;
                _total += size;
            }
            InvalidateProgress();
        }

        public void OnUploaded(Guid identity, long bytesUploaded)
        {
            long bytesToUpload;
            if (!_toUpload.TryGetValue(identity, out bytesToUpload))
                return;
            lock (_lock)
            {
                if (!_toUpload.TryGetValue(identity, out bytesToUpload))
                    return;
                // Example: 1000 bytes remaining and 400 uploaded leaves 600. A further 700 takes
                // it to -100, and the entry is removed.
                bytesToUpload -= bytesUploaded;
                if (bytesToUpload > 0)
                {
                    _toUpload[identity] = bytesToUpload;
                }
                else
                {
                    _toUpload.Remove(identity);
                }
            }
            
            InvalidateProgress();
        }

        public void OnChangesetRemoved(Guid identity)
        {
            lock (_lock)
            {
                // A removed changeset's remaining bytes leave the sum but stay in _total, so they
                // count as uploaded until nothing is pending.
                _toUpload.Remove(identity);
            }
            InvalidateProgress();
        }

        void InvalidateProgress()
        {
            var progress = (0L, 0L);
            lock (_lock)
            {
                // With nothing pending the total is reset, so the next changeset starts a fresh
                // (0, size) count.
                if (_toUpload.Count == 0)
                {
                    _total = 0;
                    progress = (0L, 0L);
                }
                else
                {
                    // Example: _total 3000 with 600 and 400 still remaining reports (2000, 3000).
                    var toUpload = _toUpload.Values.Sum();
                    progress = (_total - toUpload, _total);
                }
            }
            // The listener is called after the lock is released, so the call does not hold it.
            _dataProviderListener.UploadProgress(progress.Item1, progress.Item2);
        }

        private static long CalculateNewFilesSize(INChangesetData changeset)
        {
            // Counts only files whose ids are among the changeset's changed files, summed across
            // every change's new file snapshot.
            var newFileIds = changeset.GetChangedFiles().AsHashSet();
            return changeset.Changes.Sum(change => change.New.ActualFileSnapshot.Files.Where(file => newFileIds.Contains(file.Id)).Sum(file => file.Size));
        }
    }
}
