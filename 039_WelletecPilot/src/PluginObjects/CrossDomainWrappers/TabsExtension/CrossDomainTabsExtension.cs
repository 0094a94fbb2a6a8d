/*
 * Wraps a plugin's tabs extension for calls from another application domain. Tab building,
 * activation changes and disposal are forwarded by tab id, and any exception becomes a
 * PluginException naming the plugin.
 */
using System;
using System.Security.Permissions;
using Welletec.Pilot.SDK.Tabs;

namespace Welletec.Pilot.PluginObjects.CrossDomainWrappers.TabsExtension
{
    internal class CrossDomainTabsExtension<TTabsContext> : MarshalByRefObject, ITabsExtension<TTabsContext>
    {
        readonly ITabsExtension<TTabsContext> _tabsExtension;
        readonly string _extensionName;

        public CrossDomainTabsExtension(ITabsExtension<TTabsContext> tabsExtension)
        {
            _tabsExtension = tabsExtension;
            // The name is read once from the domain current at construction, so the wrapper must
            // be built inside the plugin's domain to carry its name.
            _extensionName = AppDomainEx.GetPluginName(AppDomain.CurrentDomain);
        }
        public void BuildTabs(ITabsBuilder builder, TTabsContext context)
        {
            try
            {
                _tabsExtension.BuildTabs(builder, context);
            }
            catch (Exception ex)
            {
                // Passes on the plugin name together with the original exception, so the host can
                // see which plugin failed.
                throw new PluginException(_extensionName, ex);
            }
        }

        public void OnIsActiveChanged(Guid tabId, bool isActive)
        {
            try
            {
                _tabsExtension.OnIsActiveChanged(tabId, isActive);
            }
            catch (Exception ex)
            {
                throw new PluginException(_extensionName, ex);
            }
        }

        public void OnDisposed(Guid tabId)
        {
            try
            {
                _tabsExtension.OnDisposed(tabId);
            }
            catch (Exception ex)
            {
                throw new PluginException(_extensionName, ex);
            }
        }

        /// <summary>
        /// Null disables lease expiry for this proxy.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService() =>
            null;
    }
}
