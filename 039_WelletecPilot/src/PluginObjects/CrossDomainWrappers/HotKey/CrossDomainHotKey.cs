/*
 * Wraps a plugin's hot-key handler so the host can call it across application domains. Each call
 * is forwarded, and any exception is rethrown as a PluginException tagged with the plugin name.
 */
using System;
using System.Security.Permissions;
using Welletec.Pilot.SDK.HotKey;

namespace Welletec.Pilot.PluginObjects.CrossDomainWrappers.HotKey
{
    internal class CrossDomainHotKey<THotKeyContext> : MarshalByRefObject, IHotKey<THotKeyContext>
    {
        readonly IHotKey<THotKeyContext> _hotKey;
        readonly string _extensionName;

        public CrossDomainHotKey(IHotKey<THotKeyContext> hotKey)
        {
            _hotKey = hotKey;
            // The name is taken from the domain current at construction, so the wrapper must be
            // created inside the plugin's domain.
            _extensionName = AppDomainEx.GetPluginName(AppDomain.CurrentDomain);
        }

        public void AssignHotKeys(IHotKeyCollection hotKeyCollection)
        {
            try
            {
                _hotKey.AssignHotKeys(hotKeyCollection);
            }
            catch (Exception ex)
            {
                throw new PluginException(_extensionName, ex);
            }
        }
        public void OnHotKeyPressed(string commandId, THotKeyContext context)
        {
            try
            {
                _hotKey.OnHotKeyPressed(commandId, context);
            }
            catch (Exception ex)
            {
                throw new PluginException(_extensionName, ex);
            }
        }
        /// <summary>
        /// Returning null gives the proxy no lease expiry, so remote calls don't fail after an idle
        /// period.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService() =>
            null;
    }
}
