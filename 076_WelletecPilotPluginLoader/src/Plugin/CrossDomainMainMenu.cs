/*
 * Forwards main menu calls from the host to a plugin's IMainMenu across the AppDomain boundary.
 * Any exception the plugin throws is rethrown as a PluginException tagged with the plugin's name,
 * so the host can tell which plugin failed.
 */
using System;
using System.Security.Permissions;
using Welletec.Pilot.PluginLoader.ClientHost;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.Plugin
{
    internal class CrossDomainMainMenu : MarshalByRefObject, IMainMenu
    {
        private readonly IMainMenu _mainMenu;
        private readonly string _extensionName;

        /// <summary>
        /// The name recorded is the one GetPluginName returns for the AppDomain that is current
        /// when the wrapper is constructed.
        /// </summary>
        public CrossDomainMainMenu(IMainMenu mainMenu)
        {
            _mainMenu = mainMenu;
            _extensionName = AppDomain.CurrentDomain.GetPluginName();
        }

        public void BuildMenu(IMenuHost menuHost)
        {
            try
            {
                _mainMenu.BuildMenu(menuHost);
            }
            catch (Exception e)
            {
                // The original exception becomes InnerException and supplies the message.
                // PluginException serializes PluginName, so the name survives the trip back across
                // domains.
                throw new PluginException(_extensionName, e);
            }
        }

        public void OnMenuItemClick(string itemName)
        {
            try
            {
                _mainMenu.OnMenuItemClick(itemName);
            }
            catch (Exception e)
            {
                throw new PluginException(_extensionName, e);
            }
        }

        /// <summary>
        /// A null lease means the proxy never expires while the host holds it.
        /// </summary>
        [SecurityPermission( SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure )]
        public override Object InitializeLifetimeService()
        {
            return null;
        }
    }
}
