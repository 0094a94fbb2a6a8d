/*
 * Does the same for task context menus as the object menu wrapper: menu building and clicks pass
 * straight through to the wrapped handler. Any exception is rethrown as a PluginException tagged
 * with the plugin name taken when the wrapper was built.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    internal class TaskContextMenu : MarshalByRefObject, ITaskContextMenu
    {
        private readonly ITaskContextMenu _taskContextMenu;
        private readonly string _extensionName;

        public TaskContextMenu(ITaskContextMenu taskContextMenu)
        {
            _taskContextMenu = taskContextMenu;
            // Taken from the current application domain at construction, before any menu call, so
            // later failures need no lookup.
            _extensionName = AppDomainEx.GetPluginName(AppDomain.CurrentDomain);
        }

        public void BuildContextMenu(IMenuHost menuHost, IEnumerable<ITaskObject> selection)
        {
            try
            {
                _taskContextMenu.BuildContextMenu(menuHost, selection);
            }
            catch (Exception e)
            {
                // Catching every Exception keeps plugin errors from reaching the host as raw
                // exception types.
                throw new PluginException(_extensionName, e);
            }
        }

        public void OnMenuItemClick(string itemName)
        {
            try
            {
                _taskContextMenu.OnMenuItemClick(itemName);
            }
            catch (Exception e)
            {
                throw new PluginException(_extensionName, e);
            }
        }

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object  InitializeLifetimeService()
	    {
            // Without this null lease the remoting lease could expire and leave the host holding a
            // dead proxy.
            return null;
	    }
    }
}
