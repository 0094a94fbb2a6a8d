/*
 * Tracks file archive operations by database name: open, start, stop or clean one, or stop all of
 * them.
 */
namespace Welletec.Pilot.Server.FileArchiveChecker
{
    public interface IFileArchiveOperationsPool
    {
        IFileArchiveOperation Open(string databaseName);

        void StartNew(IFileArchiveOperation operation, string databaseName);

        void Stop(string databaseName);
        
        void CleanOperation(string databaseName);

        void StopAll();
    }
}
