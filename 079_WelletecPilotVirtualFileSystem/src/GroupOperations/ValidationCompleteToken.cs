/*
 * One object serves two sides. The task sets the last-item flag and listens for completion. The
 * validator reads IsLastItem and raises completion with an action or a full result. The
 * action-only overload never sets DoItForAll. After Deactivate, raised completions are dropped and
 * nothing re-enables the token.
 */
using System;

namespace Welletec.Pilot.VirtualFileSystem.GroupOperations
{
    public class ValidationCompleteToken : IValidationCompleteTokenSource, IValidationCompleteToken
    {
        bool _isLastItem;

        #region IValidationCompleteTokenSource Members

        public bool IsLastItem
        {
            get { return _isLastItem; }
        }

        public event EventHandler<ValidationCompleteEventArgs> ValidationCompleted;

        public void RaiseValidationCompleted(TaskValidationResult result)
        {
            // A raise with no subscriber, or after Deactivate, is ignored, so the task it belongs
            // to does not advance.
            if (ValidationCompleted != null && !_deactivated)
                ValidationCompleted(this, new ValidationCompleteEventArgs(result));
        }

        public void RaiseValidationCompleted(TaskValidationAction action)
        {
            // The shorthand always passes DoItForAll false, so RetryValidation is accepted here.
            RaiseValidationCompleted(new TaskValidationResult(action, false));
        }

        public void SetIsLastItem(bool value)
        {
            _isLastItem = value;
        }

        #endregion

        bool _deactivated;
        public void Deactivate()
        {
            _deactivated = true;
        }
    }

    public class ValidationCompleteEventArgs : EventArgs
    {
        public TaskValidationResult Result { get; private set; } 
        public ValidationCompleteEventArgs(TaskValidationResult result)
        {
            Result = result;
        }
    }
}
