/*
 * Wraps a plugin's INewTabPage for the host domain. The plugin name is captured once in the
 * constructor from the domain that creates the wrapper. Both forwarded calls turn any exception
 * into a PluginException with that name, so the host can tell which plugin failed.
 */
using System;
using System.Security.Permissions;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    internal class CrossDomainNewTabPage : MarshalByRefObject, INewTabPage
    {
        private readonly INewTabPage _newTabPage;
        private readonly string _pluginName;
        
        public CrossDomainNewTabPage(INewTabPage newTabPage)
        {
            _newTabPage = newTabPage;
            _pluginName = AppDomainEx.GetPluginName(AppDomain.CurrentDomain);
        }

        #region Implementation of INewTabPage

        public void BuildNewTabPage(INewTabPageHost host)
        {
            try
            {
                _newTabPage.BuildNewTabPage(host);
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception.
                throw new PluginException(_pluginName, ex);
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
