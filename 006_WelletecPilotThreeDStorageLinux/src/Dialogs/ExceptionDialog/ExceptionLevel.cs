/*
 * Severity levels that callers pass with a message to IDialogService.ShowExceptionDialog.
 */
namespace Welletec.Pilot.ThreeDStorageLinux.Dialogs.ExceptionDialog
{
    public enum ExceptionLevel
    {
        Exception,
        Error,
        Warning
    }
}
