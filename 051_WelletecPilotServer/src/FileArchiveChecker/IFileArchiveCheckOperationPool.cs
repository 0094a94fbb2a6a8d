/*
 * Lets callers start, look up and stop one file-archive check per database, and reach the shared
 * logger.
 */
namespace Welletec.Pilot.Server.FileArchiveChecker
{
    public interface IFileArchiveCheckOperationPool
    {
        IFileArchiveCheckOperationLogger Logger { get; }
        IFileArchiveCheckOperation Open(string databaseName);
        void StartNew(string databaseName, bool validateChecksum);
        void Stop(string databaseName);
    }
}
