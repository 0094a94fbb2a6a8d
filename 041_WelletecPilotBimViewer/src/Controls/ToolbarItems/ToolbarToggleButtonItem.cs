/*
 * Toolbar toggle button whose checked state can be set directly or mirrored from a toggle command.
 * Setting IsChecked to true raises OnChecked.
 */
using System;
using Welletec.Pilot.BimViewer.Controls.Tools.Commands;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.BimViewer.Controls.ToolbarItems
{
    public class ToolbarToggleButtonItem : ToolbarButtonItem, IToolbarToggleButtonItem, IToolbarToggleButtonItemBuilder
    {
        public ToolbarToggleButtonItem(string name) : base(name)
        {
            
        }

        public event EventHandler OnChecked;

        public bool IsChecked
        {
            get { return _isChecked; }

            // OnChecked fires on every assignment of true, even when the item is already checked,
            // and never fires on false.
            set
            {
                _isChecked = value;
                NotifyOfPropertyChange();

                if (_isChecked)
                {
                    OnChecked?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public IToolbarToggleButtonItemBuilder WithIsChecked(bool value)
        {
            IsChecked = value;
            return this;
        }

        /// <summary>
        /// Becomes the button's command and takes the command's current state without raising a
        /// notification or OnChecked. After that, each IsCheckedChanged goes through the IsChecked
        /// setter, so OnChecked fires whenever the command reports checked.
        /// </summary>
        public IToolbarToggleButtonItemBuilder WithStateCommand(IToggleDelegateCommand toggleCommand)
        {
            Command = toggleCommand;
            _isChecked = toggleCommand.IsChecked;
            toggleCommand.IsCheckedChanged += OnCommandIsCheckedChanged;
            return this;
        }

        private void OnCommandIsCheckedChanged(object sender, EventArgs e)
        {
            IsChecked = ((IToggleDelegateCommand)sender).IsChecked;
        }

        private bool _isChecked;
    }
}
