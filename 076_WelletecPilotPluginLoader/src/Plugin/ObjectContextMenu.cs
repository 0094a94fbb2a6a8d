/*
 * Wraps a plugin's object context menu so that any exception it throws reaches the caller as a
 * PluginException carrying the plugin's name.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;

namespace Welletec.Pilot.PluginLoader.Plugin
{
    class ObjectContextMenu : MarshalByRefObject, SDK.IObjectContextMenu
    {
        private readonly SDK.IObjectContextMenu _objectContextMenu;

        private readonly string _extensionName;

        public ObjectContextMenu(SDK.IObjectContextMenu objectContextMenu)
        {
            _objectContextMenu = objectContextMenu;
            // The name is looked up once, from the application domain that creates the wrapper,
            // and reused for every failure.
            _extensionName = AppDomainEx.GetPluginName(AppDomain.CurrentDomain);
        }

        public void BuildContextMenu(SDK.IMenuHost menuHost, IEnumerable<SDK.IDataObject> selection, bool isContext)
        {
            try
            {
                _objectContextMenu.BuildContextMenu(menuHost, selection, isContext);
            }
            catch (Exception ex)
            {
                // The original exception is passed along with the name, so its details are not
                // lost.
                throw new ClientHost.PluginException(_extensionName, ex);
            }
        }

        public void OnMenuItemClick(string itemName)
        {
            try
            {
                _objectContextMenu.OnMenuItemClick(itemName);
            }
            catch (Exception ex)
            {
                throw new ClientHost.PluginException(_extensionName, ex);
            }
        }

        /// <summary>
        /// A null lease keeps this marshal-by-reference wrapper alive for remote callers.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
