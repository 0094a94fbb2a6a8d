/*
 * Wraps a plugin's task context menu so the host can call it by reference from another application
 * domain. Any exception thrown by the wrapped menu is caught and rethrown as a PluginException
 * carrying the plugin's name. The name is read once, at construction, and both menu calls share
 * the same catch-and-rethrow path.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    [Obsolete]
    internal class CrossDomainTaskContextMenu : MarshalByRefObject, ITaskContextMenu
    {
        private readonly ITaskContextMenu _taskContextMenu;
        private readonly string _extensionName;

        public CrossDomainTaskContextMenu(ITaskContextMenu taskContextMenu)
        {
            _taskContextMenu = taskContextMenu;
            // The name comes from whichever domain runs the constructor, so the wrapper has to be
            // built inside the plugin's own domain for the tag to name that plugin.
            _extensionName = AppDomainEx.GetPluginName(AppDomain.CurrentDomain);
        }

        public void BuildContextMenu(IMenuHost menuHost, IEnumerable<ITaskObject> selection)
        {
            try
            {
                _taskContextMenu.BuildContextMenu(menuHost, selection);
            }
            catch (Exception ex)
            {
                // The caught exception is passed into the PluginException together with the stored
                // name, so the host can tell which plugin failed.
                throw new PluginException(_extensionName, ex);
            }
        }

        public void OnMenuItemClick(string itemName)
        {
            try
            {
                _taskContextMenu.OnMenuItemClick(itemName);
            }
            catch (Exception ex)
            {
                throw new PluginException(_extensionName, ex);
            }
        }

        [SecurityPermission(SecurityAction.Demand, Infrastructure = true)]
        public override object InitializeLifetimeService()
        {
            // Returning null gives the remoting lease no expiry, so the proxy held in the other
            // domain does not go stale on a timeout.
            return null;
        }
    }
}
