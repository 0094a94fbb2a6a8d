/*
 * Wraps one automation script for the list. IsActive starts as the inverse of IsPaused. Setting
 * Name or IsActive first asks the updater, and only stores and notifies when it returns true.
 * Inline rename goes through the editable base class: CopyFromSource seeds the edit buffer from
 * Name, and CommitChanges writes EditName back through Name. A rejected duplicate therefore leaves
 * the old name in place.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.MyAdmin.Properties;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools.Behaviors;

namespace Welletec.Pilot.MyAdmin.Automation
{
    public class AutomationScriptNodeViewModel : EditableViewModelBase, INavigationAwareNode<string>, IEditableItem
    {
        private readonly IAutomationScriptUpdater _updater;
        private string _name;
        private bool _isActive;
        private bool _isSelected;

        public AutomationScriptNodeViewModel(AutomationScript script, IAutomationScriptUpdater updater)
        {
            _updater = updater;
            Source = script;
            _name = script.Name;
            _isActive = !script.IsPaused;
        }

        public string Name
        {
            get => _name;
            set
            {
                // On rejection the old name stays and no notification is raised.
                if (_updater.UpdateName(_name, value))
                {
                    _name = value;
                    NotifyOfPropertyChange(nameof(Name));
                }
            }
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                // The updater works in terms of paused, so the value is inverted.
                if (_updater.SetPaused(_name, !value))
                {
                    _isActive = value;
                    NotifyOfPropertyChange(nameof(IsActive));
                }
            }
        }

        /// <summary>
        /// Follows the current name, so it changes after a successful rename.
        /// </summary>
        public string NavigationId => _name;

        public bool IsNavigationTarget => true;

        public bool IsEditable => true;

        public AutomationScript Source { get; }

        public override string ToString()
        {
            return Name;
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                NotifyOfPropertyChange(nameof(IsSelected));
            }
        }

        protected override void CopyFromSource()
        {
            // Writes the base class's buffer field directly.
            _editName = Name;
        }

        protected override void CommitChanges()
        {
            Name = EditName;
        }
    }
}
