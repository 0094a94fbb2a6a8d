/*
 * Lets a remote caller save a merge tab's merged output and be told, through its listener, once
 * the tab reports the save done.
 */
namespace Welletec.Pilot.PluginLoader.ClientHost
{
    using System;
    using System.Security.Permissions;
    using Welletec.Pilot.ClientCore;
    using Welletec.Pilot.SDK;

    public class XpsMerger : MarshalByRefObject, IXpsMerger
    {
        private readonly IXpsMergerTab _xpsMergerTab;

        public XpsMerger(IXpsMergerTab xpsMergerTab)
        {
            _xpsMergerTab = xpsMergerTab;
        }

        public void SaveMergedXps(string filepath, IXpsMergerSaveListener saveListener)
        {
            _xpsMergerTab.SaveTo(filepath, () => saveListener.OnSaveCompleted(filepath));
        }

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            // A null lease means remoting never expires this object, so client proxies stay valid.
            return null;
        }
    }
}
