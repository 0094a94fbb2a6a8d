/*
 * Hands chat-control requests to an inner IChatControlsProvider; it is exported for plugins and
 * passed by reference across AppDomains.
 */
namespace Welletec.Pilot.PluginObjects.ExportObjects
{
    using System;
    using System.ComponentModel.Composition;
    using SDK;

    [Export(typeof(IChatControlsProvider))]
    public class ChatControlsProvider : MarshalByRefObject, IChatControlsProvider
    {
        private readonly IChatControlsProvider _extensionChatControlsProvider;
        /// <summary>
        /// Stores the provider as given, with no null check, so a null one throws
        /// NullReferenceException on the first call.
        /// </summary>
        public ChatControlsProvider(IChatControlsProvider extensionChatControlsProvider)
        {
            _extensionChatControlsProvider = extensionChatControlsProvider;
        }
        /// <summary>
        /// A null options argument is forwarded as null.
        /// </summary>
        public ChatControl GetObjectChatsControl(Guid objectId, IChatControlsOptions options = null)
        {
            return _extensionChatControlsProvider.GetObjectChatsControl(objectId, options);
        }

        public IChatControlsOptions NewChatControlOptions()
        {
            return _extensionChatControlsProvider.NewChatControlOptions();
        }
    }
}
