/*
 * Lists the chats of a storage object with the info panel shown and the ObjectRelated chat kind.
 * It plugs the storage variants into ObjectChatsViewModel: existing chats open in
 * StorageObjectChatViewModel, and a new chat starts in NewStorageObjectChatViewModel.
 */
using Welletec.Pilot.Client.Chats.Chat;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Dialogs.ChatForObject
{
    internal class StorageObjectChatsViewModel : ObjectChatsViewModel
    {
        public StorageObjectChatsViewModel(INObject source, IViewModelContext viewModelContext) : base(source, viewModelContext, ChatViewDisplayType.ShowInfoPanel, ChatKind.ObjectRelated)
        {
        }

        protected override ChatViewModel CreateChatViewModel(IViewModelContext context, IBatchMessageLoader messageLoader, INChatInfo chatInfo)
        {
            // Uses the source object held by the base class, so every existing chat gets a header
            // for the same object.
            return new StorageObjectChatViewModel(context, _source, messageLoader, chatInfo);
        }

        protected override ChatViewModel CreateNewChatViewModel(IViewModelContext context, IBatchMessageLoader messageLoader, INObject source)
        {
            // Passes itself as the chat-creation interaction, so this view model's OnChatCreated
            // receives the chat that the new-chat view model creates or detects.
            return new NewStorageObjectChatViewModel(context, source, this, messageLoader);
        }
    }
}
