/*
 * Contract for moving between the database list, a single DatabaseInfo, server settings, and the
 * reserved connections of an AbstractWorkplace.
 */
namespace Welletec.Pilot.MyAdmin
{
    public interface INavigationService
    {
        void NavigateToDatabase(DatabaseInfo database);
        void BackToDatabaseList();
        void NavigateToServerSettings();
        void NavigateToReservedConnections(AbstractWorkplace workplace);
    }
}
