/*
 * Settings contract exposing a single read-only flag for automatic updates.
 */
namespace Welletec.Pilot.Client.PilotStorage.VirtualFileSystem
{
    public interface IStorageSettings
    {
        bool IsAutoUpdateEnabled { get; }
    }
}
