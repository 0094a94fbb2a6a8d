/*
 * Forwards task context menu calls from the host to a plugin's ITaskContextMenu across AppDomains.
 * BuildContextMenu receives the menu host and the selected tasks, and OnMenuItemClick receives the
 * clicked item's name. Any plugin exception comes back as a PluginException carrying the plugin's
 * name.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using Welletec.Pilot.PluginLoader.ClientHost;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.Plugin
{
    internal class TaskContextMenu : MarshalByRefObject, ITaskContextMenu
    {
        private readonly ITaskContextMenu _taskContextMenu;
        private readonly string _extensionName;

        public TaskContextMenu(ITaskContextMenu taskContextMenu)
        {
            _taskContextMenu = taskContextMenu;
            // The plugin name is captured once, from the AppDomain current at construction.
            _extensionName = AppDomain.CurrentDomain.GetPluginName();
        }

        public void BuildContextMenu(IMenuHost menuHost, IEnumerable<ITaskObject> selection)
        {
            try
            {
                // The selection is passed through as given, without copying or filtering.
                _taskContextMenu.BuildContextMenu(menuHost, selection);
            }
            catch (Exception e)
            {
                // The plugin's exception becomes InnerException, and its message becomes the
                // PluginException message.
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

        /// <summary>
        /// A null lease keeps the proxy from expiring while the host holds it.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
