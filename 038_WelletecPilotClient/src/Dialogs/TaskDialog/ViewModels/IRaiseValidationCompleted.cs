/*
 * Lets a view model raise its validation-completed notification.
 */
namespace Welletec.Pilot.Client.Dialogs.TaskDialog.ViewModels
{
    internal interface IRaiseValidationCompleted
    {
        void RaiseValidationCompleted();
    }
}
