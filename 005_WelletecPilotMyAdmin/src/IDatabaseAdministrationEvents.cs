using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// The server's notices of one database: its changed people, organisation units and metadata.
    /// </summary>
    internal interface IDatabaseAdministrationEvents
    {
        void Subscribe(IListener<INPerson> listener);

        void Unsubscribe(IListener<INPerson> listener);

        void Subscribe(IListener<DOrganisationUnit> listener);

        void Unsubscribe(IListener<DOrganisationUnit> listener);

        void Subscribe(IListener<DMetadataChanged> listener);

        void Unsubscribe(IListener<DMetadataChanged> listener);
    }
}
