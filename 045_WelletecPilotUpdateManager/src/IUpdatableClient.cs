/*
 * Client hooks the update commands use: shutdown, offline mode and waiting for a server update.
 */
namespace Welletec.Pilot.UpdateManager
{
    public interface IUpdatableClient
    {
        ClientUpdatePanelViewModel ClientUpdatePanelViewModel { get; }

        void ForceOfflineMode();

        void BeginShutdown();

        void WaitForServerToUpdate(bool isWaiting);
    }
}
