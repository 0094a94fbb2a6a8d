/*
 * Read-only facts about the storage. VirtualDriveLetter is nullable, so callers must handle a
 * missing letter.
 */
namespace Welletec.Pilot.Client.PilotStorage
{
    public interface IPilotStorageInfo
    {
        string ClientName { get; }
        bool IsMounted { get; }
        char? VirtualDriveLetter { get; }
        IOpenedFilesMonitor OpenedFilesMonitor { get; }
    }
}
