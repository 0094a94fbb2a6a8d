/*
 * Toolbar button that also has a checked state and a drop-down menu built when it is asked for.
 * Reading Menu clears the shared item list, then raises SubmenuRequested with a builder that
 * writes into that same list, so subscribers rebuild the contents on each read. The checked state
 * can follow a toggle command through its IsCheckedChanged event.
 */
using System;
using System.Collections;
using Welletec.Pilot.BimViewer.Controls.Tools.Commands;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.BimViewer.Controls.ToolbarItems
{
    public class ToolbarMenuButtonItem : ToolbarButtonItem, IToolbarMenuButtonItem, IToolbarMenuButtonItemBuilder
    {
        public ToolbarMenuButtonItem(string name) : base(name)
        {
            _builder = new ToolbarBuilder(_subItems);
        }

        public event EventHandler<SubmenuRequestedEventArgs> SubmenuRequested;

        public IEnumerable Menu
        {
            get
            {
                // Clearing first means entries from an earlier read never remain; with no
                // subscriber, the menu comes back empty.
                _builder.Clear();
                SubmenuRequested?.Invoke(this, new SubmenuRequestedEventArgs(_builder));
                // The same ArrayList instance is returned on every read, and only its contents
                // change.
                return _subItems;
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }

            set
            {
                _isChecked = value;
                NotifyOfPropertyChange();
            }
        }

        public IToolbarMenuButtonItemBuilder WithIsChecked(bool value)
        {
            IsChecked = value;
            return this;
        }

        /// <summary>
        /// Copies the state straight into the field, so no notification is raised at setup. Unlike
        /// the toggle button item, this does not assign Command; later changes from the command go
        /// through IsChecked and notify.
        /// </summary>
        public IToolbarMenuButtonItemBuilder WithStateCommand(IToggleDelegateCommand toggleCommand)
        {
            _isChecked = toggleCommand.IsChecked;
            toggleCommand.IsCheckedChanged += OnCommandIsCheckedChanged;
            
            return this;
        }

        private void OnCommandIsCheckedChanged(object sender, EventArgs e)
        {
            IsChecked = ((IToggleDelegateCommand)sender).IsChecked;
        }

        private bool _isChecked;
        private readonly IToolbarBuilder _builder;
        /// <summary>
        /// Created by a field initializer before the constructor body runs, so the builder wraps
        /// this exact list.
        /// </summary>
        private readonly ArrayList _subItems = new ArrayList();
        
    }
}
