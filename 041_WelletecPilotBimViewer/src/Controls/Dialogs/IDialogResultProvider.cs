/*
 * Exposes the nullable result a dialog reports when it closes.
 */
namespace Welletec.Pilot.BimViewer.Controls.Dialogs
{
    interface IDialogResultProvider
    {
        bool? CloseResult { get; }
    }
}
