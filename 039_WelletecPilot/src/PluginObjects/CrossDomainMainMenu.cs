/*
 * Wraps a plugin's IMainMenu for calls from the host domain. The plugin name is read from the
 * current application domain in the constructor, so it is the name of whichever domain creates the
 * wrapper. Any exception from BuildMenu or OnMenuItemClick is rethrown as a PluginException that
 * carries that name and keeps the original as its inner exception.
 */
using System;
using System.Security.Permissions;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    internal class CrossDomainMainMenu : MarshalByRefObject, IMainMenu
    {
        private readonly IMainMenu _mainMenu;
        private readonly string _extensionName;

        public CrossDomainMainMenu(IMainMenu mainMenu)
        {
            _mainMenu = mainMenu;
            _extensionName = AppDomainEx.GetPluginName(AppDomain.CurrentDomain);
        }

        #region Implementation of IMainMenu

        public void BuildMenu(IMenuHost menuHost)
        {
            try
            {
                _mainMenu.BuildMenu(menuHost);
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
                _mainMenu.OnMenuItemClick(itemName);
            }
            catch (Exception ex)
            {
                throw new PluginException(_extensionName, ex);
            }
        }
        #endregion

        /// <summary>
        /// A null lease keeps the proxy from expiring by timeout.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
