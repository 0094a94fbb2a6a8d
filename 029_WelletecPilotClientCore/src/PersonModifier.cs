/*
 * Collects pending changes to a person and to a position through two fluent builders and sends
 * them to the backend. PersonModifier hands out a fresh builder from ChangePerson or
 * ChangePosition and keeps only the latest of each. Apply passes each builder's accumulated update
 * record to IBackend.Apply, person first and position second, then forgets that builder.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ClientCore
{
    internal class PersonChangeBuilder : IPersonChangeBuilder, IPersonUpdateInfo
    {
        private readonly DPersonUpdateInfo _personUpdateInfo;

        public PersonChangeBuilder()
        {
            _personUpdateInfo = new DPersonUpdateInfo();
        }

        public IPersonChangeBuilder SetInactive(bool isInactive)
        {
            _personUpdateInfo.IsInactive = isInactive;
            return this;
        }

        public IPersonChangeBuilder SetComment(string comment)
        {
            _personUpdateInfo.Comment = comment;
            return this;
        }

        public IPersonChangeBuilder SetEmail(string email)
        {
            _personUpdateInfo.Email = email;
            return this;
        }

        public DPersonUpdateInfo GetPersonUpdateInfo()
        {
            return _personUpdateInfo;
        }
    }

    public class PersonModifier : IPersonModifier
    {
        private readonly IBackend _backend;
        /// <summary>
        /// Null until ChangePerson or ChangePosition is called, and set back to null once Apply has
        /// sent it.
        /// </summary>
        private PersonChangeBuilder _personBuilder;
        private PositionChangeBuilder _positionBuilder;

        public PersonModifier(IBackend backend)
        {
            _backend = backend;
        }

        public IPersonChangeBuilder ChangePerson()
        {
            // A second call discards any settings made on the previous builder, because only this
            // field is kept.
            _personBuilder = new PersonChangeBuilder();
            return _personBuilder;
        }

        public IPositionChangeBuilder ChangePosition()
        {
            _positionBuilder = new PositionChangeBuilder();
            return _positionBuilder;
        }

        public void Apply()
        {
            // Throws when no builder was requested. It also throws on a second Apply straight
            // after a successful one, because both fields were cleared.
            if (_personBuilder == null && _positionBuilder == null)
                throw new InvalidOperationException("There are no changes to apply");

            if (_personBuilder != null)
            {
                var info = _personBuilder.GetPersonUpdateInfo();
                _backend.Apply(info);
                // Cleared only after the backend call returns, so a repeated Apply does not resend
                // the update; if Apply throws, the builder stays set.
                _personBuilder = null;
            }

            if (_positionBuilder != null)
            {
                var info = _positionBuilder.GetPositionUpdateInfo();
                _backend.Apply(info);
                _positionBuilder = null;
            }
        }
    }

    internal class PositionChangeBuilder : IPositionChangeBuilder, IPositionUpdateInfo
    {
        private readonly DOrganisationUnitUpdateInfo _updateInfo;

        public PositionChangeBuilder()
        {
            _updateInfo = new DOrganisationUnitUpdateInfo();
        }

        public IPositionChangeBuilder SetVicePeople(IEnumerable<int> personIds)
        {
            // Replaces rather than appends, so the list ends up holding exactly the given ids in
            // their given order.
            _updateInfo.VicePersons.Clear();
            _updateInfo.VicePersons.AddRange(personIds);

            return this;
        }

        public DOrganisationUnitUpdateInfo GetPositionUpdateInfo()
        {
            return _updateInfo;
        }
    }
}
