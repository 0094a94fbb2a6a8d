/*
 * Forwards system tray menu building and item clicks from the host to a plugin's ISystemTrayMenu
 * across AppDomains. Exceptions from the plugin are rethrown as a PluginException carrying the
 * plugin's name.
 */
using System;
using Welletec.Pilot.PluginLoader.ClientHost;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.Plugin
{
    public class CrossDomainSystemTrayMenu : MarshalByRefObject, ISystemTrayMenu
    {
        private readonly ISystemTrayMenu _systemTrayMenu;
        private readonly string _pluginName; 

        public CrossDomainSystemTrayMenu(ISystemTrayMenu systemTrayMenu)
        {
            _systemTrayMenu = systemTrayMenu;
            // The name comes from the AppDomain current when this wrapper is created.
            _pluginName = AppDomain.CurrentDomain.GetPluginName(); 
        }

        /// <summary>
        /// A null lease means the remoting proxy never expires.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void BuildMenu(IMenuHost menuHost)
        {
            try
            {
                _systemTrayMenu.BuildMenu(menuHost);
            }
            catch (Exception ex)
            {
                // The original exception is preserved as InnerException, and its message becomes
                // the PluginException message.
                throw new PluginException(_pluginName, ex);
            }
        }

        public void OnMenuItemClick(string itemName)
        {
            try
            {
                _systemTrayMenu.OnMenuItemClick(itemName);
            }
            catch (Exception ex)
            {
                throw new PluginException(_pluginName, ex);
            }
        }
    }
}
