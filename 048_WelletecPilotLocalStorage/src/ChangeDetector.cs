/*
 * Keeps the local store's record of server changesets consistent with the server. It fills gaps by
 * asking the remote side for missing id ranges. When the server disagrees with a stored changeset,
 * it rolls that changeset back. Init runs lazily on the first public call and scans the whole
 * stored range once. The last and minimum known ids are cached, with -1 meaning the value has not
 * been read from storage yet. A rollback removes the changeset, resets the affected objects to
 * LastChange -1 and asks the remote side to reload them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    class ChangeDetector
    {
        private readonly ILocalStorage _localStorage;
        private readonly IRemoteStorage _remote;
        private readonly IInvalidVersionRestorer _invalidVersionRestorer;
        /// <summary>
        /// Objects already restored by this instance; each one is restored at most once during the
        /// instance's lifetime.
        /// </summary>
        private readonly HashSet<Guid> _restored = new HashSet<Guid>();
        private bool _isInit;
        /// <summary>
        /// Reset to -1 by RevertInvalidChangeset when the current last changeset is removed, which
        /// forces a fresh read from storage.
        /// </summary>
        private long _lastKnownChangesetId = -1;
        private long _minKnownChangesetId = -1;

        public ChangeDetector(ILocalStorage localStorage, IRemoteStorage remote,
            IInvalidVersionRestorer invalidVersionRestorer)
        {
            if (localStorage == null)
                throw new ArgumentNullException("localStorage");
            if (remote == null)
                throw new ArgumentNullException("remote");
            if (invalidVersionRestorer == null)
                throw new ArgumentNullException("invalidVersionRestorer");

            _localStorage = localStorage;
            _remote = remote;
            _invalidVersionRestorer = invalidVersionRestorer;
        }

        public void SetLastChangeset(INChangeset changeset)
        {
            Init();

            if (changeset != null)
            {
                CheckForNewerKnownChanges(changeset.Id);
                AddChangesets(new[] { changeset });
            }
        }

        /// <summary>
        /// Returns false, with actualChangeset 0, when the given changeset is at or beyond the last
        /// known one, without querying storage. Example: last known 100, asked with 90, storage max
        /// for the object 95 gives true and 95.
        /// </summary>
        public bool WasChanged(Guid id, long changeset, out long actualChangeset)
        {
            Init();
            actualChangeset = 0;
            if (changeset >= GetLastKnownChangesetId())
                return false;
            
            var changesetId = _localStorage.GetMaxChangesetIdByObject(id);
            
            // A result of 0 means storage has no changeset recorded for the object.
            if(changesetId == 0)
                return false;

            actualChangeset = changesetId;
            return changesetId > changeset;
        }

        public void AddChangesets(IReadOnlyList<INChangeset> changesets)
        {
            Init();

            HashSet<long> knownChangesets;
            ValidateKnownChangesets(changesets, out knownChangesets);

            var minId = GetMinKnownChangesetId();
            // When any id is below the stored minimum, only ids strictly above it are kept. If
            // none remain, nothing is stored.
            if (changesets.Any(x => x.Id < minId))
            {
                changesets = changesets.Where(x => x.Id > minId).ToList();
                if (!changesets.Any())
                    return;
            }

            var last = GetLastKnownChangesetId();
            foreach (var changeset in changesets)
            {
                if (knownChangesets.Contains(changeset.Id))
                    continue;

                // last advances only across consecutive ids. Example: starting at 10 with ids 11,
                // 12 and 14, last ends at 12 while the cached maximum becomes 14, so the scan
                // below finds the gap at 13.
                if (changeset.Id - last == 1)
                    last = changeset.Id;

                if (changeset.Id > _lastKnownChangesetId)
                    _lastKnownChangesetId = changeset.Id;
            }

            _localStorage.AddChangesets(changesets);
            LoadLostChangesets(last);
        }

        private void Init()
        {
            if (_isInit)
                return;

            // Starting from 0 makes the first use check the whole stored range for gaps.
            LoadLostChangesets(0);

            _isInit = true;
        }

        private long GetLastKnownChangesetId()
        {
            if (_lastKnownChangesetId == -1)
                _lastKnownChangesetId = _localStorage.GetMaxKnownChangesetId();
            return _lastKnownChangesetId;
        }

        private long GetMinKnownChangesetId()
        {
            if (_minKnownChangesetId == -1)
                _minKnownChangesetId = _localStorage.GetMinKnownChangesetId();

            return _minKnownChangesetId;
        }

        internal void LoadLostChangesets(long from)
        {
            var knownId = GetLastKnownChangesetId();
            if (knownId == from)
                return;

            var ids = _localStorage.GetChangesetIds(from);
            // Each gap between neighbouring stored ids is requested as currentId..nextId-1.
            // Example: ids 3, 4 and 7 give LoadChangesets(4, 6).
            for (var i = 0; i < ids.Count - 1; i++)
            {
                var currentId = ids[i];
                var nextId = ids[i + 1];
                if (nextId - currentId > 1)
                    _remote.LoadChangesets(currentId, nextId - 1);
            }
        }

        private void CheckForNewerKnownChanges(long lastServerChangeset)
        {
            var knownId = GetLastKnownChangesetId();
            // When the local last id is not ahead of the server, only that single changeset is
            // reloaded.
            if (knownId <= lastServerChangeset)
                _remote.LoadChangesets(knownId, knownId);

            // Local changesets above the server's last id are unknown to the server and are rolled
            // back. Example: server 50 and local 53 revert 51, 52 and 53.
            for (var changesetId = lastServerChangeset + 1; changesetId <= knownId; changesetId++)
            {
                RevertInvalidChangeset(changesetId);
            }
        }

        private void ValidateKnownChangesets(IEnumerable<INChangeset> serverChangesets,
            out HashSet<long> knownChangesets)
        {
            knownChangesets = new HashSet<long>();
            foreach (var changeset in serverChangesets)
            {
                var id = _localStorage.GetChangesetIdentity(changeset.Id);
                // An empty identity means the id is not stored locally, so the changeset is
                // neither marked known nor reverted.
                if (id != Guid.Empty)
                {
                    if (id == changeset.Identity)
                    {
                        knownChangesets.Add(changeset.Id);
                        continue;
                    }

                    RevertInvalidChangeset(changeset.Id);
                    // After rolling back a changeset whose identity differs from the server's, it
                    // and its predecessor are requested again, with the lower bound clamped at 0.
                    _remote.LoadChangesets(Math.Max(0, changeset.Id - 1), changeset.Id);
                }
            }
        }

        private void RevertInvalidChangeset(long id)
        {
            var knownChangeset = _localStorage.GetChangeset(id);
            if (knownChangeset == null)
                return;

            _localStorage.RemoveChangeset(id);
            if (id == _lastKnownChangesetId)
                _lastKnownChangesetId = -1;

            var types = _localStorage.LoadMetadata().Types;
            foreach (var objectId in knownChangeset.Changed)
            {
                var obj = _localStorage.LoadObject(objectId);

                // Objects no longer stored locally, or already restored earlier, are skipped.
                // Their ids are still sent to LoadObjects below.
                if (obj == null || _restored.Contains(objectId))
                    continue;

                _invalidVersionRestorer.Restore(obj, types);
                var restored = obj.Clone();
                // LastChange -1 marks the stored copy as not matching any changeset until the
                // remote reload replaces it.
                restored.LastChange = -1;
                _localStorage.UpdateObject(restored);
                _restored.Add(objectId);
            }
            _remote.LoadObjects(knownChangeset.Changed);
        }
    }
}
