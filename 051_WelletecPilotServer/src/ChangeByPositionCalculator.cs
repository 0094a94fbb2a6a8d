/*
 * Decides whether a change to an object is acceptable for a given organisation position. Object
 * security must first approve the change with that position as the access subject. Then the
 * object's type is looked up, and for each user-state attribute whose value actually changed, the
 * transition manager must allow that state transition for the position. It also maps a position to
 * the person holding it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Описывает класс, выполняющий расчет доступности измененного объекта для позиции
    /// </summary>
    class ChangeByPositionCalculator
    {
        private readonly IObjectSecurity _objectSecurity;
        private readonly IReadOnlyDictionary<int, INOrganisationUnit> _organisationUnits;
        private readonly IMetadataStorage _metadataStorage;
        private readonly TransitionManager _transitionManager;

        public ChangeByPositionCalculator(IObjectSecurity objectSecurity, IReadOnlyDictionary<int, INOrganisationUnit> organisationUnits, IMetadataStorage metadataStorage)
        {
            _objectSecurity = objectSecurity;
            _organisationUnits = organisationUnits;
            _metadataStorage = metadataStorage;
            // The loader reads metadataStorage.Metadata through a delegate, so it gets the
            // storage's current metadata whenever it calls it rather than a copy captured here.
            var stateLoader = new MetadataStateDataLoader(() => metadataStorage.Metadata);
            _transitionManager = new TransitionManager(stateLoader);
        }

        /// <summary>
        /// Проверяет доступность изменения для переданной позиции
        /// </summary>
        public async Task<bool> IsChangeAvailableForPositionAsync(INChange change, int position)
        {
            // The security check gets a map holding only this change, keyed by the new object's
            // id.
            var changesById = new Dictionary<Guid, INChange>();
            changesById.Add(change.New.Id, change);
            var (isAvailable, _) = await _objectSecurity.DemandChangeAsync(
                change.Old, change, AccessSubject.ByPosition(position, _organisationUnits), changesById,  _organisationUnits);
            
            if (!isAvailable) return false;

            // An unknown type id is treated as not available.
            if (!_metadataStorage.TypesCache.Types.TryGetValue(change.New.TypeId, out var type)) return false;

            // Далее проверяем статусы
            var stateAttrs = type.Attributes.Where(x => x.Type == MAttrType.UserState);
            foreach (var attr in stateAttrs)
            {
                // Unchanged state attributes need no transition check, and one disallowed
                // transition rejects the whole change.
                if (!StateChanged(attr, change, out var oldState, out var newState)) continue;

                // Если состояние изменено, то проверяем есть ли переход
                if (!_transitionManager.IsTransitionAvailable(attr, oldState, newState, position, change.New.Attributes))
                    return false;
            }
            return true;
        }

        public int PersonOnPosition(int position)
        {
            if (_organisationUnits.TryGetValue(position, out var unit))
                return unit.Person;

            // Returns 0 when the position is not among the organisation units.
            return 0;
        }

        private bool StateChanged(INAttribute attr, INChange change, out Guid oldState, out Guid newState)
        {
            newState = SystemStates.NONE_STATE_ID;
            oldState = SystemStates.NONE_STATE_ID;

            // If the attribute is absent in the new version, it does not count as a change, even
            // when the old version had it.
            if (!change.New.Attributes.TryGetValue(attr.Name, out var newValue))
            {
                return false;
            }

            newState = (Guid)newValue;

            // For a new object, or one without the old value, the change counts only if the new
            // state is not NONE; oldState stays NONE, so the transition is checked from NONE. The
            // casts throw InvalidCastException if a value is not a boxed Guid.
            if (change.Old == null || !change.Old.Attributes.TryGetValue(attr.Name, out var oldValue))
            {
                return (Guid)newValue != SystemStates.NONE_STATE_ID;
            }
            oldState = (Guid)oldValue;
            // Equals on the boxed values compares the Guids themselves.
            return !oldValue.Equals(newValue);
        }
    }
}
