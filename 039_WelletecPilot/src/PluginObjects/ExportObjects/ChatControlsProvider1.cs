/*
 * Passes chat-control requests through to a wrapped provider and returns the results as WPF
 * elements, turning each returned contract into a FrameworkElement with the add-in pipeline
 * adapter.
 */
using Welletec.Pilot.SDK;
using System;
using System.AddIn.Pipeline;
using System.Security.Permissions;
using System.Windows;

namespace Welletec.Pilot.PluginObjects.ExportObjects
{
    class ChatControlsProvider1: MarshalByRefObject, IChatControlsProvider
    {
        private readonly IControlsProviderCrossDomain _controlsProvider;

        public ChatControlsProvider1(IControlsProviderCrossDomain controlsProvider)
        {
            _controlsProvider = controlsProvider;
        }

        public FrameworkElement GetObjectChatsControl(Guid objectId, IChatControlsOptions options = null)
        {
            // ContractToViewAdapter turns the contract returned by the provider into a
            // FrameworkElement that this side can host.
            return FrameworkElementAdapters.ContractToViewAdapter(
                _controlsProvider.GetObjectChatControl(objectId, options));
        }

        public IChatControlsOptions NewChatControlOptions()
        {
            return _controlsProvider.NewChatControlOptions();
        }

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            // A null lease makes this remoting object live indefinitely, so callers holding a
            // reference never hit lease expiry.
            return null;
        }
    }
}
