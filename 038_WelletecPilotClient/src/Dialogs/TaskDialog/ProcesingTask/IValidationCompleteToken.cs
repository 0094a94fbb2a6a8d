using System;

namespace Welletec.Pilot.Client.Dialogs.TaskDialog.ProcesingTask
{
    /// <summary>
    /// Lets a validation step report its outcome for the current item, either as a result or as an
    /// action.
    /// </summary>
    public interface IValidationCompleteToken : VirtualFileSystem.GroupOperations.IValidationCompleteToken
    {
        bool IsLastItem { get; }
        void RaiseValidationCompleted(TaskValidationResult result);
        void RaiseValidationCompleted(TaskValidationAction action);
    }

    /// <summary>
    /// Owner side of the token. It raises ValidationCompleted and can be deactivated.
    /// </summary>
    public interface IValidationCompleteTokenSource : IValidationCompleteToken
    {
        event EventHandler<ValidationCompleteEventArgs> ValidationCompleted;
        void SetIsLastItem(bool value);
        void Deactivate();
    }

    public enum TaskValidationAction
    {
        Accept,
        AbortTask,
        SkipItem,
        RetryValidation,
        // The outcomes 079's GroupOperations token family adds (DocumentValidator's and the
        // agreement dialog's); the token casts them across by number.
        ContinueValidate,
        FinishValidate,
        Signed
    }
}
