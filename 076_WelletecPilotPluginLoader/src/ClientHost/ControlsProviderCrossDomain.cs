/*
 * Delegates chat-control requests for an object to the extension's provider, passing the options
 * straight through, and returns each view as a System.AddIn native handle contract paired with its
 * interaction.
 */
using System;
using Welletec.Pilot.PluginObjects;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    public class ControlsProviderCrossDomain : CrossAppDomainObject, IControlsProviderCrossDomain
    {
        private readonly IChatControlsProvider _extensionChatControlsProvider;

        public ControlsProviderCrossDomain(IChatControlsProvider extensionChatControlsProvider)
        {
            _extensionChatControlsProvider = extensionChatControlsProvider;
        }

        public NativeChatControl GetObjectChatControl(Guid objectId, IChatControlsOptions options = null)
        {
            var control = _extensionChatControlsProvider.GetObjectChatsControl(objectId, options);
            // The view is converted with ViewToContractAdapter because a WPF element cannot cross
            // an isolation boundary directly; its interaction object is passed on unchanged.
            return new NativeChatControl(System.AddIn.Pipeline.FrameworkElementAdapters.ViewToContractAdapter(control.View),
                control.Interaction);
        }

        public IChatControlsOptions NewChatControlOptions()
        {
            // The extension creates the options object; callers fill it and pass it back to
            // GetObjectChatControl.
            return _extensionChatControlsProvider.NewChatControlOptions();
        }
    }
}
