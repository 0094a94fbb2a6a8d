/*
 * Builds chat controls for an object on behalf of extensions. A caller gets options from
 * NewChatControlOptions, sets them, and passes them to GetObjectChatsControl. That method loads
 * the object from the repository, turns the options into display flags, and wraps an
 * ObjectChatsControl bound to a new chats view model.
 */
using System;
using Welletec.Pilot.Client.Chats.Chat;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Dialogs.ChatForObject;
using Welletec.Pilot.PluginObjects.CrossDomainWrappers;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.Extensions
{
    public class ExtensionChatControlsProvider : IChatControlsProvider 
    {
        private readonly IViewModelContext _viewModelContext;
        public ExtensionChatControlsProvider(IViewModelContext viewModelContext)
        {
            _viewModelContext = viewModelContext;
        }

        public ChatControl GetObjectChatsControl(Guid objectId, IChatControlsOptions options = null)
        {
            // Options that are not the concrete ChatControlsOptions type, including null, fall
            // back to defaults.
            var serverOptions = options as ChatControlsOptions ?? new ChatControlsOptions();

            var obj = _viewModelContext.Context.GetRepository().GetObject(objectId);
            var displayType = GetChatViewDisplayType(serverOptions);
            var chatsViewModel = new ExtensionsObjectChatsViewModel(obj.Source, _viewModelContext, serverOptions,
                displayType);

            return new ChatControl(new ObjectChatsControl { DataContext = chatsViewModel }, chatsViewModel);
        }

        public IChatControlsOptions NewChatControlOptions()
        {
            return new ChatControlsOptions();
        }

        private ChatViewDisplayType GetChatViewDisplayType(ChatControlsOptions options)
        {
            // The flags combine: with both caption and chat info set, the result is ShowHeader |
            // ShowInfoPanel; with neither set, it stays None.
            var displayType = ChatViewDisplayType.None;
            if (options.ShowObjectCaption)
            {
                displayType |= ChatViewDisplayType.ShowHeader;
            }

            if (options.ShowChatInfo)
            {
                displayType |= ChatViewDisplayType.ShowInfoPanel;
            }
            return displayType;
        }
    }
}
