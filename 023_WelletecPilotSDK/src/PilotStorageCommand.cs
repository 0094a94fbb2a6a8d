/*
 * Names the storage commands: download, get latest, lock, freeze, subscribe, unmount, commit,
 * publish, revert and discard.
 */
namespace Welletec.Pilot.SDK
{
    public enum PilotStorageCommand
    {
        Download,
        GetLatestVersion,
        Lock,
        Unlock,
        Freeze,
        Unfreeze,
        Subsribe,
        Unsubscribe,
        Unmount,
        Commit,
        Publish,
        PublishAndCommit,
        AppendPublish,
        AppendPublishAndCommit,
        Revert,
        Discard
    }
}
