/*
 * Receives notifications, addressed by database name, about changes and about indexing progress
 * given as a ushort percent.
 */
namespace Welletec.Pilot.Server
{
    public interface IDatabaseListener
    {
        void NotifyChanged(string databaseName);
        void NotifyIndexingStateChanged(string databaseName, ushort percent);
    }
}
