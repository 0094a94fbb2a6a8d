/*
 * Wraps a toggle button for plugins and keeps a checked flag in step with the underlying builder
 * and its ToggleDelegateCommand. On construction it reads the current checked state and command
 * when the builder is a ToolbarToggleButtonItem. Setting IsChecked pushes the value to the builder
 * and to the command. Setting OnClick replaces the command with one that records the new state
 * before calling the plugin's callback.
 */
using Welletec.Pilot.Bim.SDK.ModelTab.Toolbar;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Controls.Tools.Commands;
using Welletec.Pilot.BimViewer.Controls.ToolbarItems;
using System;

namespace Welletec.Pilot.BimViewer.SDK.Toolbar
{
    public class PluginToolbarToggleItem : PluginToolbarCommandItem, IToolbarToggleItem
    {
        private readonly IToolbarToggleButtonItemBuilder _itemBuilder;

        public PluginToolbarToggleItem(string id, IToolbarToggleButtonItemBuilder itemBuilder, IContextThreadDispatcher dispatcher)
            : base(id, itemBuilder, dispatcher)
        {
            _itemBuilder = itemBuilder;
            InitItem();
        }

        private bool _isChecked;

        private void InitItem()
        {
            if (_itemBuilder is ToolbarToggleButtonItem item)
            {
                _isChecked = item.IsChecked;
                // The as cast leaves Command null if the item's command is some other type.
                Command = item.Command as ToggleDelegateCommand;
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // An unchanged value returns early, so the builder and command are not updated
                // again.
                if (_isChecked == value)
                    return;
                _isChecked = value;
                _itemBuilder.WithIsChecked(_isChecked);
                if (Command is ToggleDelegateCommand command)
                    command.IsChecked = value;
            }
        }

        public Action<bool> OnClick
        {
            set
            {
                // Example: a click reports IsChecked true, so the setter stores true, updates the
                // builder and command, and then value(true) runs. The command can execute only
                // while IsEnabled is true.
                Command = new ToggleDelegateCommand(o =>
                {
                    IsChecked = o.IsChecked;
                    value(IsChecked);
                },
                () => IsEnabled);
                // The new command is also given to the builder so the button on screen uses it.
                _itemBuilder.WithStateCommand(Command as ToggleDelegateCommand);
            }
        }
    }
}
