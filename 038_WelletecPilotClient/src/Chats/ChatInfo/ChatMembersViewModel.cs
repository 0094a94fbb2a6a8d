/*
 * Lists a chat's members and decides what the current person may do with them and with the chat.
 * Load merges member records by person and rebuilds the shown items from the records not deleted,
 * skipping persons the repository does not know; Notify takes the chat's new data. Adding,
 * removing and taking away admin rights are each sent as one members message through the
 * repository's message modifier. Removals and admin changes also update the items at once, while
 * additions only raise OnMemberAdded. After a change, CanExecuteCommandsChanged reports the
 * rename, leave and notification state derived from the current person's item, and the commands
 * are re-evaluated.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Chats.ChatInfo
{
    /// <summary>
    /// Members tab of the chat side panel: the chat's members, adding and removing them, and what the
    /// current person may do with the chat (rename, leave, notifications).
    /// </summary>
    public class ChatMembersViewModel : PropertyChangedBase, ICompactTabItem
    {
        protected readonly IViewModelContext _viewModelContext;
        protected readonly IProjectionsRepository _repository;
        protected INChat _chat;
        /// <summary>
        /// Every record received, deleted ones included, one per person; only ActualMembers become
        /// items.
        /// </summary>
        private readonly List<INChatMember> _members = new List<INChatMember>();
        private readonly DelegateCommand<ChatMemberItemViewModel> _removeMemberCommand;
        private readonly DelegateCommand<ChatMemberItemViewModel> _removeAdminCommand;

        public event EventHandler<IList<int>> OnMemberAdded;
        public event EventHandler<ChatCommandsEventArgs> CanExecuteCommandsChanged;

        public ChatMembersViewModel(IViewModelContext viewModelContext, INChat chat, List<DChatRelation> relations)
        {
            _viewModelContext = viewModelContext;
            _repository = viewModelContext.Context.GetRepository();
            _chat = chat;
            ChatMembersCollection = new ObservableCollection<ChatMemberItemViewModel>();
            // The counter properties are raised on every collection change until UnsubscribeAll
            // detaches the handler.
            ChatMembersCollection.CollectionChanged += ChatMembersCollectionOnCollectionChanged;
            // Both commands need admin rights in a chat that is not personal; taking away admin
            // rights also needs the target to be an admin.
            _removeMemberCommand = new DelegateCommand<ChatMemberItemViewModel>(m => RemoveMembersFromChat(new[] { m.Id }), m => m != null && CanEditMembers);
            _removeAdminCommand = new DelegateCommand<ChatMemberItemViewModel>(RemoveAdmin, m => m != null && m.IsAdmin && CanEditMembers);
        }

        public ObservableCollection<ChatMemberItemViewModel> ChatMembersCollection { get; }

        public IEnumerable<INChatMember> ActualMembers => _members.Where(x => !x.IsDeleted);

        /// <summary>
        /// The current person's item, null when they are not listed; the repository is asked on
        /// each read.
        /// </summary>
        public ChatMemberItemViewModel CurrentMember => ChatMembersCollection.FirstOrDefault(x => x.Id == _repository.CurrentPerson().Id);

        public int MembersCount => ChatMembersCollection.Count;

        /// <summary>
        /// Only an admin of a chat that is not personal may edit members, and so rename the chat.
        /// </summary>
        public bool CanEditMembers => CurrentMember?.IsAdmin == true && _chat.Type != ChatKind.Personal;

        public bool CanRenameChat => CanEditMembers;

        /// <summary>
        /// Any listed member may leave, except in a personal chat.
        /// </summary>
        public bool CanLeaveChat => CurrentMember != null && _chat.Type != ChatKind.Personal;

        /// <summary>
        /// Read from the member record rather than the item; false when the current person has no
        /// record.
        /// </summary>
        public bool IsNotifiable => _members.FirstOrDefault(x => x.PersonId == _repository.CurrentPerson().Id)?.IsNotifiable ?? false;

        public ICommand RemoveMemberCommand => _removeMemberCommand;

        public ICommand RemoveAdminCommand => _removeAdminCommand;

        public string Title => Client.Properties.Resources.Members;

        public ImageSource Icon => Icons.Instance.UsersGroupIcon;

        /// <summary>
        /// Null for an empty list, so no counter is shown.
        /// </summary>
        public string CounterText => ChatMembersCollection.Any() ? ChatMembersCollection.Count.ToString() : null;

        public bool IsCounterHighlighted => false;

        /// <summary>
        /// Takes the chat's new name and type, then tells what may be done with it now.
        /// </summary>
        public void Notify(IEnumerable<INChatInfo> chatInfos)
        {
            var info = chatInfos.FirstOrDefault(x => x.Chat.Id == _chat.Id);
            if (info == null)
                return;

            // Only the chat is replaced; the members stay, but the rights are reported again since
            // they depend on the chat type.
            _chat = info.Chat;
            OnCanExecuteCommandsChangedInvoke();
        }

        /// <summary>
        /// Merges the members by person (a later record replaces an earlier one) and lists those not
        /// deleted.
        /// </summary>
        public void Load(IEnumerable<INChatMember> members)
        {
            foreach (var member in members)
            {
                // A later record for a person replaces the earlier one, also within one batch.
                // Records for person 5 as admin and then as deleted leave only the deleted one, so
                // person 5 is not listed.
                _members.RemoveAll(x => x.PersonId == member.PersonId);
                _members.Add(member);
            }

            // The items are rebuilt from scratch on every Load.
            ChatMembersCollection.Clear();
            foreach (var member in ActualMembers)
            {
                var person = _repository.GetPerson(member.PersonId);
                // Persons the repository does not know are left out.
                if (person == DPerson.Null)
                    continue;

                AddMember(person, _repository.GetOrganisationUnit(person.MainPosition()), member.IsAdmin);
            }

            OnCanExecuteCommandsChangedInvoke();
            UpdateToolbar();
        }

        public virtual void AddMembersToChat(IEnumerable<int> personIds)
        {
            // Drops duplicates, people already listed and unknown persons. Ids 3, 3, 7 with 7
            // already listed give [3].
            var newMembers = personIds.Distinct()
                .Where(id => ChatMembersCollection.All(c => c.Id != id) && _repository.GetPerson(id) != DPerson.Null)
                .ToList();
            if (!newMembers.Any())
                return;

            // The items are not changed here; the new members appear when Load runs again.
            SendAddMemberMessage(newMembers);
            OnMemberAdded?.Invoke(this, newMembers);
        }

        public virtual void RemoveMembersFromChat(IEnumerable<int> personIds)
        {
            var ids = personIds.ToList();
            // Only ids present in the list are removed; others are ignored.
            var toRemove = ChatMembersCollection.Where(x => ids.Contains(x.Id)).ToList();
            if (!toRemove.Any())
                return;

            SendDeleteMemberMessage(toRemove);
            // The items are removed right after sending, so the list does not wait for new member
            // data.
            foreach (var member in toRemove)
                ChatMembersCollection.Remove(member);

            // The current person may have removed themselves, so the rights and commands are
            // checked again.
            OnCanExecuteCommandsChangedInvoke();
            UpdateToolbar();
        }

        /// <summary>
        /// A chat that exists sends its member changes right away, so nothing more is to be done.
        /// </summary>
        public virtual void MessageGenerated()
        {
        }

        public void UnsubscribeAll()
        {
            ChatMembersCollection.CollectionChanged -= ChatMembersCollectionOnCollectionChanged;
        }

        protected virtual void SendAddMemberMessage(List<int> newChatMembersIds)
        {
            var messageModifier = _repository.NewMessageModifier();
            foreach (var personId in newChatMembersIds)
                messageModifier.NewMember(_chat.Id, personId);
            // All changes of the call go out together in one members message with the chat's name.
            messageModifier.SendChatMembersMessage(_chat.Name);
        }

        protected virtual void SendDeleteMemberMessage(IEnumerable<ChatMemberItemViewModel> membersIdsForRemove)
        {
            var messageModifier = _repository.NewMessageModifier();
            foreach (var member in membersIdsForRemove)
                messageModifier.EditMember(_chat.Id, member.Id).SetIsDeleted(true);
            messageModifier.SendChatMembersMessage(_chat.Name);
        }

        protected virtual void SendRemoveAdminMessage(IEnumerable<ChatMemberItemViewModel> membersForRemove)
        {
            var messageModifier = _repository.NewMessageModifier();
            foreach (var member in membersForRemove)
                messageModifier.EditMember(_chat.Id, member.Id).SetIsAdmin(false);
            messageModifier.SendChatMembersMessage(_chat.Name);
        }

        protected void AddMember(INPerson person, INOrganisationUnit position, bool isAdmin = false)
        {
            ChatMembersCollection.Add(new ChatMemberItemViewModel(person, position, isAdmin));
        }

        protected void OnCanExecuteCommandsChangedInvoke()
        {
            // The event carries the rename, leave and notification state in that order.
            CanExecuteCommandsChanged?.Invoke(this, new ChatCommandsEventArgs(CanRenameChat, CanLeaveChat, IsNotifiable));
        }

        protected void UpdateToolbar()
        {
            NotifyOfPropertyChange(nameof(CanEditMembers));
            _removeMemberCommand.RaiseCanExecuteChanged();
            _removeAdminCommand.RaiseCanExecuteChanged();
        }

        private void RemoveAdmin(ChatMemberItemViewModel member)
        {
            SendRemoveAdminMessage(new[] { member });
            // The item is updated right after sending, and UpdateToolbar re-evaluates both
            // commands for it.
            member.IsAdmin = false;
            UpdateToolbar();
        }

        private void ChatMembersCollectionOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyOfPropertyChange(nameof(CounterText));
            NotifyOfPropertyChange(nameof(MembersCount));
        }
    }
}
