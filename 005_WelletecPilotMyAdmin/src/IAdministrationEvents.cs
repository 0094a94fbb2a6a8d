using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// The server's notices of changed people, organisation units and metadata, to the listeners
    /// of the database named (lower case).
    /// </summary>
    internal interface IAdministrationEvents
    {
        void Subscribe(string databaseName, IListener<INPerson> listener);

        void Unsubscribe(string databaseName, IListener<INPerson> listener);

        void Subscribe(string databaseName, IListener<DOrganisationUnit> listener);

        void Unsubscribe(string databaseName, IListener<DOrganisationUnit> listener);

        void Subscribe(string databaseName, IListener<DMetadataChanged> listener);

        void Unsubscribe(string databaseName, IListener<DMetadataChanged> listener);
    }
}
