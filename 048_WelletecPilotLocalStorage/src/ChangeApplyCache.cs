/*
 * Memoizes the result of applying a set of changes to an object, keyed by object id and guarded by
 * one lock. A cached entry is reused only while the source object's LastChange matches the one it
 * was built from. In that case only changes whose identity is not yet recorded are applied on top
 * of the cached result. InvalidateIdentity drops every entry that used a given changeset, and
 * InvalidateObject drops one object's entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.LocalStorage
{
    public class ChangeApplyCache
    {
        private readonly object _locker = new object();
        private readonly Dictionary<Guid, Entry> _entries = new Dictionary<Guid, Entry>();

        public INObject Apply(Guid id, INObject source, IReadOnlyCollection<ObjectChange> changes)
        {
            // With no changes the source is returned as is and nothing is cached.
            if (changes.Any())
            {
                lock (_locker)
                {
                    Entry entry;
                    // A missing entry, or a source whose LastChange differs from the cached one
                    // (null counts as a value), means a full rebuild from the source. Any earlier
                    // result is discarded.
                    if (!_entries.TryGetValue(id, out entry) || entry.LastChange != source?.LastChange)
                    {
                        INObject result = Change.ApplyTo(source, changes.Select(x => x.Change));
                        _entries[id] = new Entry(source?.LastChange, new HashSet<Guid>(changes.Select(x => x.Identity)),
                            result);
                        return result;
                    }
                    // Example: an entry built at LastChange 5 with changesets {A}, then called
                    // with LastChange 5 and {A, B}, applies only B to the cached result.
                    var notAppliedChanges = changes.Where(c => !entry.AppliedChangesets.Contains(c.Identity))
                        .Select(x => x.Change).ToList();

                    if (!notAppliedChanges.Any())
                        return entry.Result;

                    INObject newResult = Change.ApplyTo(entry.Result, notAppliedChanges);
                    // The recorded set is replaced by the identities passed in this call rather
                    // than merged with the earlier set.
                    _entries[id] = new Entry(source?.LastChange, new HashSet<Guid>(changes.Select(x => x.Identity)),
                        newResult);
                    return newResult;
                }
            }
            return source;
        }

        // Delete all entries that was changed with this changeset
        public void InvalidateIdentity(Guid identity)
        {
            lock (_locker)
            {
                var invalid = new List<Guid>();
                foreach (var entry in _entries)
                {
                    if (entry.Value.AppliedChangesets.Contains(identity))
                        invalid.Add(entry.Key);
                }
                foreach (var invalidKey in invalid)
                {
                    _entries.Remove(invalidKey);
                }
            }
        }

        // Delete all entries for object
        public void InvalidateObject(Guid id)
        {
            lock (_locker)
            {
                _entries.Remove(id);
            }
        }

        private class Entry
        {
            public Entry(long? lastChange, HashSet<Guid> appliedChangesets, INObject result)
            {
                LastChange = lastChange;
                AppliedChangesets = appliedChangesets;
                Result = result;
            }

            public long? LastChange { get; }
            public HashSet<Guid> AppliedChangesets { get; }
            public INObject Result { get; }
        }
    }
}
