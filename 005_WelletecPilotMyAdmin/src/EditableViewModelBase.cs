/*
 * All edit work happens in the EditMode setter; the subclass supplies only the copy and commit
 * steps and any validation message.
 */
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// A row whose name is edited in place: starting the edit (InProgress) copies the source into
    /// EditName, accepting it commits EditName, cancelling leaves the source as it is.
    /// </summary>
    public abstract class EditableViewModelBase : PropertyChangedBase, IEditableViewModel
    {
        private EditMode _editMode = EditMode.Accepted;
        private string _editNameValidationError;
        /// <summary>
        /// Protected so CopyFromSource can set it without a change notice; the InProgress branch
        /// raises that notice afterwards.
        /// </summary>
        protected string _editName;

        public EditMode EditMode
        {
            get { return _editMode; }
            set
            {
                // Setting the current mode again does nothing, so re-entering InProgress cannot
                // overwrite text being edited.
                if (_editMode == value)
                    return;

                if (value == EditMode.InProgress)
                {
                    CopyFromSource();
                    NotifyOfPropertyChange(nameof(EditName));
                }
                else if (value == EditMode.Accepted && _editMode == EditMode.InProgress)
                {
                    // The commit runs only on the step from InProgress to Accepted and before the
                    // mode changes, so if CommitChanges throws, the mode stays InProgress; any
                    // other mode change neither copies nor commits.
                    CommitChanges();
                }

                _editMode = value;
                NotifyOfPropertyChange(nameof(EditMode));
            }
        }

        public string EditName
        {
            get { return _editName; }
            set
            {
                _editName = value;
                NotifyOfPropertyChange(nameof(EditName));
            }
        }

        public string EditNameValidationError
        {
            get { return _editNameValidationError; }
            protected set
            {
                _editNameValidationError = value;
                NotifyOfPropertyChange(nameof(EditNameValidationError));
            }
        }

        protected abstract void CopyFromSource();

        protected abstract void CommitChanges();
    }
}
