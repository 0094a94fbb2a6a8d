/*
 * Decides whether a proposed object change would be allowed for a given organisation-unit
 * position. It first asks object security whether the position may make the change. It then
 * requires every status attribute whose state actually changes to have an allowed transition for
 * that position. Transitions are checked against a TransitionManager that reads state data from
 * the current metadata each time.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class ChangeByPositionCalculator
    {
        private readonly IObjectSecurity _objectSecurity;
        private readonly IReadOnlyDictionary<int, INOrganisationUnit> _organisationUnits;
        private readonly IMetadataStorage _metadataStorage;
        private readonly TransitionManager _transitionManager;

        public ChangeByPositionCalculator(IObjectSecurity objectSecurity, IReadOnlyDictionary<int, INOrganisationUnit> organisationUnits, IMetadataStorage metadataStorage)
        {
            _objectSecurity      = objectSecurity;
            _organisationUnits   = organisationUnits;
            _metadataStorage     = metadataStorage;
            // The metadata is read through a lambda, so the loader sees the storage's current
            // metadata rather than a copy taken here.
            var stateDataLoader  = new MetadataStateDataLoader(() => _metadataStorage.Metadata);
            _transitionManager   = new TransitionManager(stateDataLoader);
        }

        public async Task<bool> IsChangeAvailableForPositionAsync(INChange change, int position)
        {
            var changes = new Dictionary<Guid, INChange>();
            // Security is checked with a change set holding just this one change, keyed by the new
            // object's id.
            changes.Add(change.New.Id, change);
            var demand = await _objectSecurity.DemandChangeAsync(change.Old, change, AccessSubject.ByPosition(position, _organisationUnits), changes, _organisationUnits);
            if (!demand.Item1)
                return false;
            // A change whose type is not in the types cache is refused rather than allowed.
            if (!_metadataStorage.TypesCache.Types.TryGetValue(change.New.TypeId, out var type))
                return false;
            foreach (var attr in type.Attributes.Where(x => x.Type == MAttrType.matStatus))
            {
                if (StateChanged(attr, change, out var oldState, out var newState))
                {
                    // Only attributes whose value really changed are checked, so an untouched
                    // status never blocks the change.
                    if (!_transitionManager.IsTransitionAvailable(attr, oldState, newState, position, change.New.Attributes))
                        return false;
                }
            }
            return true;
        }

        public int PersonOnPosition(int position)
        {
            if (_organisationUnits.TryGetValue(position, out var organisationUnit))
            {
                return organisationUnit.Person;
            }
            // An unknown position yields 0 instead of an exception.
            return 0;
        }

        private bool StateChanged(INAttribute attr, INChange change, out Guid oldState, out Guid newState)
        {
            newState = SystemStates.NONE_STATE_ID;
            oldState = SystemStates.NONE_STATE_ID;

            // A status missing from the new object counts as unchanged.
            if (!change.New.Attributes.TryGetValue(attr.Name, out var newValue))
                return false;

            newState = (Guid)newValue;

            // With no old object, or no old value, this counts as a change only when the new state
            // is a real state. For example, a new object created with the none state is not a
            // transition.
            if (change.Old == null || !change.Old.Attributes.TryGetValue(attr.Name, out var oldValue))
                return (Guid)newValue != SystemStates.NONE_STATE_ID;

            oldState = (Guid)oldValue;
            // Values are compared as boxed objects with Equals, so two equal Guids match even
            // though they are separate boxes.
            return !oldValue.Equals(newValue);
        }

    }
}
