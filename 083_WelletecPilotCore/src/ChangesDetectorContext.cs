/*
 * Accumulates object changes in memory, seeded from a set of existing changes and extended
 * whenever a processor asks to edit an object. Each object id maps to at most one change, so
 * repeated edits of one object share a single working copy. Callers read the result through
 * GetChanges.
 */
namespace Welletec.Pilot.Core
{
    using System;
    using System.Collections.Generic;

    using Welletec.Pilot.DataClasses;
    using Welletec.Pilot.DataModifier;

    public class ChangesDetectorContext : ChangesDetectorContextBase
    {
        /// <summary>
        /// Keyed by object id; holds each change whose New copy processors edit in place.
        /// </summary>
        private readonly Dictionary<Guid, DChange> _changes = new Dictionary<Guid, DChange>();

        public ChangesDetectorContext(IEnumerable<DChange> sourceChanges, IObjectLoader objectLoader, INMetadata metadata, IObjectSecurity objectSecurity, INPerson person) 
            : base (objectLoader, metadata, objectSecurity, person)
        {
            // If two source changes share a New id, the later one replaces the earlier.
            foreach (var c in sourceChanges)
            {
                _changes[c.New.Id] = c;
            }
        }

        public override DObject RequestChanging(INObject obj)
        {
            // An object already changed returns the same working copy, so successive edits
            // accumulate instead of overwriting each other.
            if (_changes.TryGetValue(obj.Id, out var objectState))
                return objectState.New;

            // A first edit records the object's current DTO as Old and a clone as New, and the
            // clone is handed out for mutation.
            var clone = obj.Clone();
            _changes[obj.Id] = new DChange(obj.Dto, clone);
            return clone;
        }

        public IReadOnlyCollection<DChange> GetChanges()
        {
            return _changes.Values;
        }

        protected override bool TryGetChange(Guid id, out INChange change)
        {
            var found = _changes.TryGetValue(id, out var ch);
            change = ch;
            return found;
        }
    }
}
