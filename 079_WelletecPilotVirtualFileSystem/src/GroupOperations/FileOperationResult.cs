using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.VirtualFileSystem.GroupOperations
{
    /// <summary>
    /// forcibly asks for processing that overrides validation checks.
    /// </summary>
    public delegate FileOperationResult ProcessFileDelegate(ProjectItem itemToProcess, bool forcibly = false);
    public delegate ObjectOperationResult ProcessObjectDelegate(IObject itemToProcess, bool forcibly = false);
    /// <summary>
    /// Passed to validation dialogs so they can report how the group operation should go on.
    /// </summary>
    public interface IValidationCompleteToken
    {
        /// <summary>
        /// True for the last item of the batch, so a dialog can tell whether an "apply to all"
        /// choice would matter.
        /// </summary>
        bool IsLastItem { get; }
        void RaiseValidationCompleted(TaskValidationResult result);
        void RaiseValidationCompleted(TaskValidationAction action);
    }

    public interface IValidationCompleteTokenSource : IValidationCompleteToken
    {
        event System.EventHandler<ValidationCompleteEventArgs> ValidationCompleted;
        void SetIsLastItem(bool value);
        /// <summary>
        /// After deactivation the token's results are no longer taken into account.
        /// </summary>
        void Deactivate();
    }

    /// <summary>
    /// Describes actions that groupoperations take as a result of Validation
    /// </summary>
    public enum TaskValidationAction
    {
        /// <summary>
        /// Proceed with the item.
        /// </summary>
        Accept,
        /// <summary>
        /// Abort task
        /// </summary>
        AbortTask,
        /// <summary>
        /// Skip item
        /// </summary>
        SkipItem,
        /// <summary>
        /// Retry validation
        /// </summary>
        RetryValidation,
        // Named by the desktop client (038).
        ContinueValidate,
        FinishValidate,
        Signed
    }
}
