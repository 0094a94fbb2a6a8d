/*
 * Lets a plugin attach a click action to a toolbar button, on top of the state the base class
 * keeps in sync with the builder.
 */
using System;
using Welletec.Pilot.Bim.SDK.ModelTab.Toolbar;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Controls.ToolbarItems;
using Welletec.Prism.Commands;

namespace Welletec.Pilot.BimViewer.SDK.Toolbar
{
    public class PluginToolbarButtonItem : PluginToolbarCommandItem, IToolbarButtonItem
    {
        private readonly IToolbarButtonItemBuilder _itemBuilder;

        public PluginToolbarButtonItem(string id, IToolbarButtonItemBuilder itemBuilder, IContextThreadDispatcher dispatcher)
            : base(id, itemBuilder, dispatcher)
        {
            _itemBuilder = itemBuilder;
        }

        public Action OnClick
        {
            set
            {
                // The new command can execute only while IsEnabled is true; the base class raises
                // CanExecuteChanged whenever that flag changes.
                Command = new DelegateCommand(value, () => IsEnabled);
                _itemBuilder.WithCommand(Command);
            }
        }
    }
}
