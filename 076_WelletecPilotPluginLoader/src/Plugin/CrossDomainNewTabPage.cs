/*
 * Forwards new-tab-page building and button clicks from the host to a plugin's INewTabPage in
 * another AppDomain. Any exception from the plugin is converted into a PluginException that
 * carries the plugin's name.
 */
using System;
using System.Security.Permissions;
using Welletec.Pilot.PluginLoader.ClientHost;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.Plugin
{
    internal class CrossDomainNewTabPage : MarshalByRefObject, INewTabPage
    {
        private readonly INewTabPage _newTabPage;
        private readonly string _pluginName; 

        public CrossDomainNewTabPage(INewTabPage newTabPage)
        {
            _newTabPage = newTabPage;
            // The plugin name is taken from the AppDomain current at construction and is reused
            // for every later error.
            _pluginName = AppDomain.CurrentDomain.GetPluginName();
        }

        public void BuildNewTabPage(INewTabPageHost host)
        {
            try
            {
                _newTabPage.BuildNewTabPage(host);
            }
            catch (Exception ex)
            {
                // The plugin's exception is kept as InnerException and its message is reused. Only
                // the exception type changes, so the host can identify the plugin.
                throw new PluginException(_pluginName,ex);
            }
        }

        public void OnButtonClick(string name)
        {
            try
            {
                _newTabPage.OnButtonClick(name);
            }
            catch (Exception ex)
            {
                throw new PluginException(_pluginName, ex);
            }
        }

        /// <summary>
        /// A null lease keeps this proxy from expiring while the host uses it.
        /// </summary>
        [SecurityPermission( SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure )]
        public override Object InitializeLifetimeService()
        {
            return null;
        }
    }
}
