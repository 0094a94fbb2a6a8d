/*
 * Wraps a plugin's IObjectContextMenu for calls from the host domain. The plugin name is taken
 * from the domain that constructs the wrapper. Exceptions from building the menu or from a click
 * are rethrown as PluginException with that name and the original inside.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    internal class CrossDomainObjectContextMenu : MarshalByRefObject, IObjectContextMenu
    {
        private readonly IObjectContextMenu _objectContextMenu;
        private readonly string _extensionName;

        public CrossDomainObjectContextMenu(IObjectContextMenu objectContextMenu)
        {
            _objectContextMenu = objectContextMenu;
            _extensionName = AppDomainEx.GetPluginName(AppDomain.CurrentDomain);
        }

        #region Implementation of IObjectContextMenu

        /// <summary>
        /// The selection and the isContext flag pass through unchanged, and the selection is not
        /// enumerated here.
        /// </summary>
        public void BuildContextMenu(IMenuHost menuHost, IEnumerable<IDataObject> selection, bool isContext)
        {
            try
            {
                _objectContextMenu.BuildContextMenu(menuHost, selection, isContext);
            }
            catch (Exception ex)
            {
                throw new PluginException(_extensionName, ex);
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
                throw new PluginException(_extensionName, ex);
            }
        }
        #endregion

        /// <summary>
        /// A null lease means the proxy never expires by timeout.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
