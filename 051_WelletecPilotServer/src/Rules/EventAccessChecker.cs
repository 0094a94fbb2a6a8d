/*
 * Decides whether a person may view a changeset: administrators always may, and others need
 * ViewObject access to the stored object behind every change.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Rules
{
    internal sealed class EventAccessChecker
    {
        private readonly IObjectLoader _objectLoader;
        private readonly INPerson _person;
        private readonly IObjectSecurity _security;

        public EventAccessChecker(IObjectLoader objectLoader, INPerson person, IObjectSecurity security)
        {
            _objectLoader = objectLoader;
            _person = person;
            _security = security;
        }

        public async Task<bool> CanViewAsync(DChangesetData changeset)
        {
            if (_person.IsAdmin)
                return true;

            foreach (var change in changeset.Changes)
            {
                // The object is loaded by the id from the change's new state, and a missing object
                // denies the whole changeset.
                var storedObject = await _objectLoader.LoadObjectAsync(change.New.Id);
                if (storedObject == null)
                    return false;

                var access = await _security.CalcAccessAsync(storedObject, AccessSubject.ByPerson(_person), 0);
                // Objects are checked one at a time and the first failure ends the loop, so later
                // objects are not loaded; a changeset with no changes passes.
                if (!access.HasFlag(AccessLevel.ViewObject))
                    return false;
            }

            return true;
        }
    }
}
