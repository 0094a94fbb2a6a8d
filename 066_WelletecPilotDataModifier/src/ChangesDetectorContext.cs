/*
 * This is the change set, keyed by object id, behind ChangesDetector: source changes are
 * registered first, and RequestChanging hands out one writable object per id, creating a change
 * the first time an id is requested.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public class ChangesDetectorContext : ChangesDetectorContextBase
    {
        private readonly Dictionary<Guid, DChange> _changes = new Dictionary<Guid, DChange>();

        public ChangesDetectorContext(IEnumerable<DChange> sourceChanges, IObjectLoader objectLoader, INMetadata metadata, IObjectSecurity objectSecurity, INPerson person) 
            : base(objectLoader, metadata, objectSecurity, person)
        {
            foreach (var change in sourceChanges)
            {
                // If two source changes have the same New.Id, the later one replaces the earlier.
                _changes[change.New.Id] = change;
            }
        }

        public override DObject RequestChanging(INObject obj)
        {
            DChange change;
            // A repeat request returns the object already handed out, so edits from several
            // processors add up on one copy.
            if (_changes.TryGetValue(obj.Id, out change))
                return change.New;

            var changedNObject = obj.Clone();
            // The stored object's Dto becomes Old and the clone becomes New, which records this as
            // a dependent change.
            _changes[obj.Id] = new DChange(obj.Dto, changedNObject);
            return changedNObject;
        }

        public IReadOnlyCollection<DChange> GetChanges()
        {
            // The result holds both source changes and dependent ones.
            return _changes.Values;
        }

        protected override bool TryGetChange(Guid id, out INChange change)
        {
            var hasChange = _changes.TryGetValue(id, out var dChange);
            change = dChange;
            return hasChange;
        }

    }
}
