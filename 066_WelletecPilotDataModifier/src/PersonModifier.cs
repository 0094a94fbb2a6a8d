/*
 * Holds at most one pending person builder and one pending position builder, and sends both to the
 * backend on Apply. Calling ChangePerson or ChangePosition again replaces the pending builder and
 * drops its settings that were never applied.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public class PersonModifier : IPersonModifier
    {
        private readonly IBackend _backend;
        private PersonChangeBuilder _personBuilder;
        private PositionChangeBuilder _positionBuilder;

        public PersonModifier(IBackend backend)
        {
            _backend = backend;
        }

        public IPersonChangeBuilder ChangePerson()
        {
            _personBuilder = new PersonChangeBuilder();
            return _personBuilder;
        }

        public IPositionChangeBuilder ChangePosition()
        {
            _positionBuilder = new PositionChangeBuilder();
            return _positionBuilder;
        }

        /// <summary>
        /// Throws when nothing is pending. Person updates are sent before position updates, and
        /// each builder is cleared only after its backend call, so a call that fails leaves that
        /// builder and any later one still pending.
        /// </summary>
        public void Apply()
        {
            if (_personBuilder == null && _positionBuilder == null)
                throw new InvalidOperationException("There are no changes to apply");

            if (_personBuilder != null)
            {
                var updateInfo = _personBuilder.GetPersonUpdateInfo();
                _backend.Apply(updateInfo);
                _personBuilder = null;
            }

            if (_positionBuilder != null)
            {
                var updateInfo = _positionBuilder.GetPositionUpdateInfo();
                _backend.Apply(updateInfo);
                _positionBuilder = null;
            }
        }
    }
}
