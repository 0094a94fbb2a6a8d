/*
 * Supports the placeholder chat for an object that has no chat yet. Its info view model reports
 * IsVirtual. Its member and description view models change only local state and report user
 * actions through IMessageGeneratedInteraction. Removing members or admins sends nothing, and
 * saving the description only signals the interaction.
 */
using Welletec.Pilot.Client.Chats.ChatInfo;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Client.Dialogs.ChatForObject
{
    class VirtualChatInfoViewModel : ChatTabsViewModel
    {
        private readonly IMessageGeneratedInteraction _messageGeneratedInteraction;
        private readonly INChatInfo _chatInfo;

        public VirtualChatInfoViewModel(IViewModelContext viewModelContext, INChatInfo chatInfo, IMessageGeneratedInteraction messageGeneratedInteraction)
            : base(viewModelContext, chatInfo, _ => { })
        {
            _chatInfo = chatInfo;
            _messageGeneratedInteraction = messageGeneratedInteraction;
        }

        protected override ChatMembersViewModel CreateChatMembersViewModel()
        {
            return new VirtualChatMembersViewModel(_viewModelContext, _chatInfo, _messageGeneratedInteraction);
        }

        protected override ChatDescriptionViewModel CreateChatDescriptionViewModel()
        {
            return new VirtualChatDescriptionViewModel(_viewModelContext, _chatInfo, _messageGeneratedInteraction);
        }

        /// <summary>
        /// ObjectChatsViewModel uses this flag to drop the placeholder once a real chat is added
        /// and to skip it when matching chat ids.
        /// </summary>
        public override bool IsVirtual => true;
    }

    class VirtualChatMembersViewModel : ChatMembersViewModel
    {
        private readonly IMessageGeneratedInteraction _messageGeneratedInteraction;
        public VirtualChatMembersViewModel(IViewModelContext viewModelContext, INChatInfo chatInfo, IMessageGeneratedInteraction messageGeneratedInteraction)
            : base(viewModelContext, chatInfo.Chat, chatInfo.Relations)
        {
            _messageGeneratedInteraction = messageGeneratedInteraction;
        }

        public override void MessageGenerated()
        {
            _messageGeneratedInteraction.OnMessageGenerated();
        }

        protected override void SendAddMemberMessage(List<int> newChatMembersIds)
        {
            // Signals the interaction first. Then it adds a NewMember entry for each id to a fresh
            // message modifier, marked as admin when the chat type is ObjectRelated.
            MessageGenerated();

            IMessageModifier messageModifier = _repository.NewMessageModifier();
            foreach (int personId in newChatMembersIds)
            {
                messageModifier.NewMember(_chat.Id, personId).SetIsAdmin(_chat.Type == ChatKind.ObjectRelated);
            }
        }

        public override void AddMembersToChat(IEnumerable<int> personIds)
        {
            var repository = _viewModelContext.Context.GetRepository();
            var newPersons = new List<int>();
            foreach (var personId in personIds)
            {
                // Persons already in the member list are skipped, and a person the repository
                // returns as DPerson.Null is ignored.
                if (ChatMembersCollection.Any(c => c.Id == personId)) continue;
                var person = repository.GetPerson(personId);
                if (person == DPerson.Null) continue;
                // Each member is listed with the organisation unit of the person's main position.
                var personOu = repository.GetOrganisationUnit(person.MainPosition());
                AddMember(person, personOu);
                newPersons.Add(person.Id);
            }
            // Commands and the toolbar refresh only when at least one person was added.
            if (!newPersons.Any()) return;

            OnCanExecuteCommandsChangedInvoke();
            UpdateToolbar();
        }

        /// <summary>
        /// Deleting members and removing admins send nothing for a virtual chat.
        /// </summary>
        protected override void SendDeleteMemberMessage(IEnumerable<ChatMemberItemViewModel> membersIdsForRemove)
        {
        }

        protected override void SendRemoveAdminMessage(IEnumerable<ChatMemberItemViewModel> membersForRemove)
        {
        }
    }

    class VirtualChatDescriptionViewModel : ChatDescriptionViewModel
    {
        private readonly IMessageGeneratedInteraction _messageGeneratedInteraction;
        public VirtualChatDescriptionViewModel(IViewModelContext viewModelContext, INChatInfo chatInfo, IMessageGeneratedInteraction messageGeneratedInteraction)
            : base(viewModelContext, chatInfo.Chat, () => true)
        {
            _messageGeneratedInteraction = messageGeneratedInteraction;
        }

        protected override void Save()
        {
            // Saving sends nothing; it only reports through the interaction.
            _messageGeneratedInteraction.OnMessageGenerated();
        }
    }
}
