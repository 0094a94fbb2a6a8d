/*
 * Supplies an object's chat view to the annotations UI. The view comes from the extension chat
 * provider with chat info, object caption and tab headers hidden.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Client.Extensions;
using System;
using System.Windows;

namespace Welletec.Pilot.Client.Xps.Annotations
{
    class ChatControlProvider : IChatControlsProvider
    {
        private readonly ExtensionChatControlsProvider _chatControlsProvider;

        public ChatControlProvider(ExtensionChatControlsProvider chatControlsProvider)
        {
            _chatControlsProvider =  chatControlsProvider;
        }

        public FrameworkElement GetObjectChatsControlView(Guid objectId)
        {
            var options = _chatControlsProvider.NewChatControlOptions();
            options.WithShowChatInfo(false)
                .WithShowObjectCaption(false)
                .WithShowTabHeaders(false);
            // Returns null when the provider gives no control for the object.
            return _chatControlsProvider.GetObjectChatsControl(objectId, options)?.View;
        }
    }
}
