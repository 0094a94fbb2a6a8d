/*
 * Bindable toolbar entry holding a command, an automation id and checked and enabled flags,
 * raising change notifications for both flags.
 */
using System.Windows.Input;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public class ToolbarItem : PropertyChangedBase
    {
        public ToolbarItem()
        {
        }

        /// <summary>
        /// Both command constructors store the command in the same ICommand property.
        /// </summary>
        public ToolbarItem(DelegateCommand command)
        {
            Command = command;
        }

        public ToolbarItem(ICommand command)
        {
            Command = command;
        }

        public string AutomationId { get; set; }

        public ICommand Command { get; set; }

        private bool _isChecked;
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                // The notification fires on every set, even when the value is unchanged.
                _isChecked = value;
                NotifyOfPropertyChange(() => IsChecked);
            }
        }

        /// <summary>
        /// Items start enabled unless explicitly disabled.
        /// </summary>
        private bool _isEnabled = true;
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
                NotifyOfPropertyChange(() => IsEnabled);
            }
        }
    }
}
