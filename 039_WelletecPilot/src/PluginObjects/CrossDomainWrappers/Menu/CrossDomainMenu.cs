/*
 * Wraps a plugin's menu so the host can call it across application domains. Any exception from
 * Build or OnMenuItemClick is turned into a PluginException that carries the plugin name.
 */
using System;
using System.Security.Permissions;
using Welletec.Pilot.SDK.Menu;

namespace Welletec.Pilot.PluginObjects.CrossDomainWrappers.Menu
{
    internal class CrossDomainMenu<TMenuContext> : MarshalByRefObject, IMenu<TMenuContext>, IDisposable
    {
        IMenu<TMenuContext> _menu;
        readonly string _extensionName;

        public CrossDomainMenu(IMenu<TMenuContext> menu)
        {
            _menu = menu;
            _extensionName = AppDomainEx.GetPluginName(AppDomain.CurrentDomain);
        }

        public void Build(IMenuBuilder builder, TMenuContext context)
        {
            try
            {
                _menu.Build(builder, context);
            }
            catch (Exception ex)
            {
                throw new PluginException(_extensionName, ex);
            }
        }

        public void OnMenuItemClick(string name, TMenuContext context)
        {
            try
            {
                _menu.OnMenuItemClick(name, context);
            }
            catch (Exception ex)
            {
                throw new PluginException(_extensionName, ex);
            }
        }

        /// <summary>
        /// A null lease keeps the proxy alive indefinitely, and it is Dispose that releases the
        /// wrapped menu instead.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService() =>
            null;

        /// <summary>
        /// Drops the reference to the menu. Later calls then throw a NullReferenceException, which
        /// surfaces wrapped in a PluginException.
        /// </summary>
        public void Dispose() => _menu = null;
    }
}
