/*
 * View model for one user state row that can be checked, navigated to by its Id and compared by
 * Id. The state with SystemStates.NONE_STATE_ID is pinned: its toggle command cannot execute, and
 * any assignment to IsChecked forces it to true. Reload re-initializes the same node from a new
 * MUserState, keeping its identity in collections.
 */
using System;
using System.Windows.Input;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.MyAdmin.Properties;
using Welletec.Pilot.VisualElements.Controls;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.UserStates
{
    public class UserStateNodeViewModel : UserStateViewModelBase, INavigationAwareNode<Guid>
    {
        private bool _isChecked;

        public UserStateNodeViewModel(MUserState state) : base(state)
        {
            ChangeCheckCommand = new DelegateCommand(() =>
            {
                IsChecked = !IsChecked;
            }, CanChecked);
        }

        public Guid NavigationId => Id;

        public bool IsNavigationTarget => true;

        public ICommand ChangeCheckCommand { get; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Any assigned value, even false, sets the field to true here and raises no change
                // notification.
                if (Id == SystemStates.NONE_STATE_ID)
                {
                    _isChecked = true;
                    return;
                }

                // Skipping an unchanged value avoids raising a redundant PropertyChanged.
                if (_isChecked == value)
                    return;

                _isChecked = value;
                NotifyOfPropertyChange("IsChecked");
            }
        }

        /// <summary>
        /// Equality and the hash both use only Id, so two nodes for the same state match in lists
        /// and sets even if their other fields differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            var node = obj as UserStateNodeViewModel;
            if (node == null)
                return false;
            
            return node.Id == Id;
        }

        protected bool Equals(UserStateNodeViewModel other)
        {
            return other.Id.Equals(Id);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public void Reload(MUserState state)
        {
            Init(state);
        }

        private bool CanChecked()
        {
            return Id != SystemStates.NONE_STATE_ID;
        }
    }
}
