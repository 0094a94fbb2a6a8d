/*
 * Shows a metadata state machine in the list. Title reads the source on every get and is not
 * stored, so after the source's title changes, Refresh must be called to raise the change.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.UserStateMachines
{
    /// <summary>
    /// A state machine of the list; renamed in place, the new title goes to the list's manager.
    /// </summary>
    internal class StateMachineNodeViewModel : EditableViewModelBase
    {
        private readonly IStatesMachineListManager _manager;

        public StateMachineNodeViewModel(MUserStateMachine source, IStatesMachineListManager manager)
        {
            Source = source;
            _manager = manager;
        }

        public MUserStateMachine Source { get; }

        public string Title => Source.Title;

        public override string ToString()
        {
            return Title;
        }

        public void Refresh()
        {
            NotifyOfPropertyChange(nameof(Title));
        }

        protected override void CopyFromSource()
        {
            // The edit starts from the title as it is now.
            _editName = Title;
        }

        protected override void CommitChanges()
        {
            // The manager gets the whole node, so it can reach both the edit and the source.
            _manager.UpdateName(this);
        }
    }
}
