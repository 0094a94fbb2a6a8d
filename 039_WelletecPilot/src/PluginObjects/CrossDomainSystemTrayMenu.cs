/*
 * A public wrapper that lets the host domain drive a plugin's tray menu. The plugin name comes
 * from the domain that constructs the wrapper. BuildMenu and OnMenuItemClick forward to the plugin
 * and rethrow any exception as a PluginException that names it and wraps the original.
 */
using System;
using System.Security.Permissions;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    public class CrossDomainSystemTrayMenu : MarshalByRefObject, ISystemTrayMenu
    {
        private readonly ISystemTrayMenu _systemTrayMenu;
        private readonly string _pluginName;

        public CrossDomainSystemTrayMenu(ISystemTrayMenu systemTrayMenu)
        {
            _systemTrayMenu = systemTrayMenu;
            // Read once here, so every later exception reports the domain that created this
            // object, not the domain of the caller.
            _pluginName = AppDomainEx.GetPluginName(AppDomain.CurrentDomain);
        }

        #region Implementation of ISystemTrayMenu

        /// <summary>
        ///Формирует меню трея
        /// </summary>
        /// <param name="menuHost">Объект для взаимодействия с формируемым меню</param>
        public void BuildMenu(IMenuHost menuHost)
        {
            try
            {
                _systemTrayMenu.BuildMenu(menuHost);
            }
            catch (Exception ex)
            {
                // The host catches a PluginException that keeps the plugin's exception as its
                // inner exception.
                throw new PluginException(_pluginName, ex);
            }
        }

        /// <summary>
        /// Вызывается при выборе пункта меню трея
        /// </summary>
        /// <param name="itemName">Имя выбранного пункта меню трея</param>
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
