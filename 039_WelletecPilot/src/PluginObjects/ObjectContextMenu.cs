/*
 * Lets a host in another application domain drive an object context-menu handler by reference.
 * Each call is forwarded unchanged to the wrapped handler, and any exception it throws comes back
 * as a PluginException carrying this plugin's name.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    internal class ObjectContextMenu : MarshalByRefObject, IObjectContextMenu
    {
        private readonly IObjectContextMenu _objectContextMenu;
        private readonly string _extensionName;

        public ObjectContextMenu(IObjectContextMenu objectContextMenu)
        {
            _objectContextMenu = objectContextMenu;
            // The name is read once, from the domain the constructor runs in, so every failure
            // from this instance reports the same plugin.
            _extensionName = AppDomainEx.GetPluginName(AppDomain.CurrentDomain);
        }

        public void BuildContextMenu(IMenuHost menuHost, IEnumerable<IDataObject> selection, bool isContext)
        {
            try
            {
                _objectContextMenu.BuildContextMenu(menuHost, selection, isContext);
            }
            catch (Exception e)
            {
                // Every exception type is caught here, including PluginException, so callers of
                // this method see only PluginException.
                throw new PluginException(_extensionName, e);
            }
        }
        
        public void OnMenuItemClick(string itemName)
        {
            try
            {
                _objectContextMenu.OnMenuItemClick(itemName);
            }
            catch (Exception e)
            {
                throw new PluginException(_extensionName, e);
            }
        }

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object  InitializeLifetimeService()
	    {
            // A null lease gives the remoting object an unlimited lifetime, so the host's proxy
            // does not expire while menus stay registered.
            return null;
	    }
    }
}
