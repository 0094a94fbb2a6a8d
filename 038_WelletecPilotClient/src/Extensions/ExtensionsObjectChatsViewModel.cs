/*
 * Object chats view model that lets extensions set chat members through IChatControlsInteraction.
 * While no chat is selected, member ids are buffered in a local list. Once a chat is selected,
 * changes go straight to that chat's members view model. The first Add to the Chats collection
 * unsubscribes the handler and moves the buffered ids into the first virtual chat, if one exists.
 */
using System.Collections.Generic;
using Welletec.Pilot.Client.Chats.ChatInfo;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Dialogs.ChatForObject;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PluginObjects.CrossDomainWrappers;
using Welletec.Pilot.SDK;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Specialized;

namespace Welletec.Pilot.Client.Extensions
{
    class ExtensionsObjectChatsViewModel : ObjectChatsViewModel, IChatControlsInteraction
    {
        private readonly ChatControlsOptions _options;
        /// <summary>
        /// Member ids buffered while no chat is selected. AddRange keeps duplicates, and
        /// List.Remove drops only one occurrence per id.
        /// </summary>
        private readonly List<int> _virtualChatMembers = new List<int>();

        public ExtensionsObjectChatsViewModel(INObject source, IViewModelContext viewModelContext, ChatControlsOptions options, Chats.Chat.ChatViewDisplayType displayType)
            : base(source, viewModelContext, displayType, ChatKind.TextAndReports)
        {
            _options = options;
            ShowChatTabHeaders = options.ShowTabHeaders;

            Chats.CollectionChanged += ChatsOnCollectionChanged;
        }        

        public void UpdateMembers(int[] memberIds)
        {
            // Replacing is remove-all then add, so with a selected chat the current member stays
            // and the new ids are added alongside them.
            RemoveAllMembers();
            AddMembers(memberIds);
        }

        public void RemoveMembers(int[] memberIds)
        {
            if (SelectedChat == null)
            {
                foreach (var id in memberIds)
                {
                    _virtualChatMembers.Remove(id);
                }
                return;
            }
            SelectedChat.ChatInfoViewModel.ChatMembersViewModel.RemoveMembersFromChat(memberIds);
        }

        public void AddMembers(int[] memberIds)
        {
            if (SelectedChat == null)
            {
                _virtualChatMembers.AddRange(memberIds);                
                return;
            }
            SelectedChat.ChatInfoViewModel.ChatMembersViewModel.AddMembersToChat(memberIds);
        }

        private void RemoveAllMembers()
        {
            if (SelectedChat == null)
            {
                _virtualChatMembers.Clear();
                return;
            }
            var chatMembers = SelectedChat.ChatInfoViewModel.ChatMembersViewModel;
            // No loaded member collection means nothing to remove.
            if (chatMembers.ChatMembersCollection == null) return;
            var remove = new List<int>();
            foreach (var member in chatMembers.ChatMembersCollection)
            {
                // Everyone except the current member is removed, so the user keeps their own place
                // in the chat.
                if (member.Id != chatMembers.CurrentMember.Id)
                    remove.Add(member.Id);
            }
            SelectedChat.ChatInfoViewModel.ChatMembersViewModel.RemoveMembersFromChat(remove);
        }

        private void ChatsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Add) return;
            // Unsubscribing first makes this a one-shot transfer: only the first Add event moves
            // the buffer.
            Chats.CollectionChanged -= ChatsOnCollectionChanged;
            var virtualTab = Chats.FirstOrDefault(c => c.ChatInfoViewModel.IsVirtual);
            virtualTab?.ChatInfoViewModel.ChatMembersViewModel.AddMembersToChat(_virtualChatMembers);
            // Cleared even when no virtual chat was found, so the buffered ids are dropped in that
            // case.
            _virtualChatMembers.Clear();
        }
    }
}
