/*
 * Decides whether one person may view every object a changeset touches. Admins pass at once. For
 * anyone else, the object behind each change's new id is loaded and its access is computed for the
 * person. The first object that can't be loaded or lacks View denies the whole changeset.
 */
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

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

            // An empty changeset passes, since the loop never runs.
            foreach (var change in changeset.Changes)
            {
                var obj = await _objectLoader.LoadObjectAsync(change.New.Id);
                if (obj == null)
                    return false;

                var access = await _security.CalcAccessAsync(obj, AccessSubject.ByPerson(_person), AccessFlags.None);
                // HasFlag needs every bit of View to be set in the computed access.
                if (!access.HasFlag(AccessLevel.View))
                    return false;
            }
            return true;
        }
    }
}
