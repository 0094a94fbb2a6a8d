/*
 * Binds one database name to a shared administration-events source, so callers can subscribe
 * listeners to person, organisation-unit and metadata-change events without passing the name. Each
 * method forwards its listener together with the stored lower-cased name.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin
{
    internal class DatabaseAdministrationEventsAdapter : IDatabaseAdministrationEvents
    {
        private readonly string _databaseName;
        private readonly IAdministrationEvents _administrationEvents;

        public DatabaseAdministrationEventsAdapter(string databaseName, IAdministrationEvents administrationEvents)
        {
            // Lower-casing lets any casing of a database name reach the same key; a null name
            // throws here.
            _databaseName = databaseName.ToLower();
            _administrationEvents = administrationEvents;
        }

        public void Subscribe(IListener<INPerson> listener)
        {
            _administrationEvents.Subscribe(_databaseName, listener);
        }

        /// <summary>
        /// Passes the same lowered name as Subscribe, so the listener is removed under the key it
        /// was added with.
        /// </summary>
        public void Unsubscribe(IListener<INPerson> listener)
        {
            _administrationEvents.Unsubscribe(_databaseName, listener);
        }

        public void Subscribe(IListener<DOrganisationUnit> listener)
        {
            _administrationEvents.Subscribe(_databaseName, listener);
        }

        public void Unsubscribe(IListener<DOrganisationUnit> listener)
        {
            _administrationEvents.Unsubscribe(_databaseName, listener);
        }

        public void Subscribe(IListener<DMetadataChanged> listener)
        {
            _administrationEvents.Subscribe(_databaseName, listener);
        }

        public void Unsubscribe(IListener<DMetadataChanged> listener)
        {
            _administrationEvents.Unsubscribe(_databaseName, listener);
        }
    }
}
