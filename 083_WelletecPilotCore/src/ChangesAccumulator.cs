/*
 * Collects changes keyed by the Id of each change's New object, so a later change for the same
 * object replaces an earlier one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public class ChangesAccumulator : IEnumerable<DChange>
    {
        private readonly Dictionary<Guid, DChange> _changes = new Dictionary<Guid, DChange>();

        public ChangesAccumulator()
        {
        }

        public ChangesAccumulator(IEnumerable<DChange> changes)
        {
            AddRange(changes);
        }

        public void Add(DChange change)
        {
            // Last one wins for a repeated id, with no merge.
            _changes[change.New.Id] = change;
        }

        public void AddRange(IEnumerable<DChange> changes)
        {
            foreach (var change in changes)
            {
                Add(change);
            }
        }

        public DChange Get(Guid id)
        {
            // Throws KeyNotFoundException for an id never added.
            return _changes[id];
        }

        public IEnumerator<DChange> GetEnumerator()
        {
            // Enumerates a copied list, so Add during enumeration does not invalidate the
            // enumerator.
            return _changes.Values.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
