/*
 * Icon choices for a balloon notification, passed to IPilotStorageDialogService.ShowBaloon.
 */
namespace Welletec.Pilot.VirtualFileSystem
{
    public enum BalloonIconKind
    {
        None,
        Info,
        Warning,
        Error
    }
}
