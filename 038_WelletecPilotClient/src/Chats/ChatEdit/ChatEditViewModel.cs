/*
 * View model for the group chat dialog that holds the chat name, the description and the member
 * list, and enables OK only when the input changed. The member list lives in an embedded
 * EditChatMembersViewModel, and ChatMembers reads the org units straight from its items. Setting
 * the name or description re-evaluates the OK command. Running OK sends a create-chat message with
 * a new id, adds the members who have a person, sends the member message and reports the new chat
 * to the list listener.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Chats.ChatsList;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Collections;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Chats.ChatEdit
{
    public class ChatEditViewModel : PropertyChangedBase, ITitleProvider
    {
        #region Fields
        protected string _chatName;
        protected string _originalName;
        private bool _canEditMembers;
        protected readonly IViewModelContext _viewModelContext;
        protected readonly IChatsListListener _chatsListListener;
        private readonly DelegateCommand _okCommand;
        /// <summary>
        /// Snapshot of the members taken in the constructor, compared with the current list by
        /// CanCLose.
        /// </summary>
        private readonly List<INOrganisationUnit> _originalMembers;
        protected string _chatDescription;
        protected string _originalDescription;
        private readonly IProjectionsRepository _repository;
        #endregion

        public ChatEditViewModel(IViewModelContext viewModelContext, IChatsListListener chatsListListener)
        {
            _viewModelContext = viewModelContext;
            _chatsListListener = chatsListListener;
            CanEditMembers = true;
            EditChatMembersViewModel = new EditChatMembersViewModel(viewModelContext);
            // Taken after the members view model exists, so it reflects that view model's starting
            // items.
            _originalMembers = ChatMembers.ToList();
            _okCommand = new DelegateCommand(Close, CanCLose);
            _repository = _viewModelContext.Context.GetRepository();
        }

        public EditChatMembersViewModel EditChatMembersViewModel { get; }
        public OrgUnitsListViewModel ItemsListViewModel => EditChatMembersViewModel;

        public IEnumerable<INOrganisationUnit> ChatMembers => EditChatMembersViewModel.OrgUnitItems.Select(e => e.OrganisationUnit);

        public string ChatName
        {
            get { return _chatName; }
            set
            {
                _chatName = value;
                NotifyOfPropertyChange(nameof(ChatName));
                // Title embeds ChatName, so it must be re-raised together with it.
                NotifyOfPropertyChange(nameof(Title));
                _okCommand.RaiseCanExecuteChanged();
            }
        }

        public string ChatDescription
        {
            get
            {
                return _chatDescription;
            }
            set
            {
                _chatDescription = value;
                NotifyOfPropertyChange(nameof(ChatDescription));
                _okCommand.RaiseCanExecuteChanged();
            }
        }

        public bool CanEditMembers
        {
            get { return _canEditMembers; }
            set
            {
                _canEditMembers = value;
                NotifyOfPropertyChange(nameof(CanEditMembers));
            }
        }

        public ICommand OkCommand => _okCommand;

        /// <summary>
        /// For example, with _originalName empty and ChatName "Team" the title is the new-chat
        /// resource followed by " — Team"; any non-empty _originalName switches to the edit
        /// resource.
        /// </summary>
        public string Title => string.IsNullOrEmpty(_originalName)
            ? Resources.NewGroupChatTitle + " — " + ChatName
            : Resources.EditGroupChatTitle + " — " + ChatName;

        protected virtual void Close()
        {
            // All messages are queued on one modifier. The create call must come first because
            // NewMember needs the id of the chat it returns.
            var mod = _repository.NewMessageModifier();
            var chatInfo = mod.SendCreateChatMessage(System.Guid.NewGuid(), _chatName, _chatDescription, ChatKind.Group);

            foreach (var member in ChatMembers)
            {
                // Members are org units, so each is mapped to the person on it; an org unit with
                // no person yields null and is skipped rather than added.
                var person = _repository.GetPersonOnOrganisationUnit(member.Id);
                if (person != null)
                    mod.NewMember(chatInfo.Chat.Id, person.Id);
            }

            mod.SendChatMembersMessage(_chatName);

            _chatsListListener.OnChatCreated(chatInfo);
        }

        /// <summary>
        /// The name must be non-empty, and at least one of name, description or members must differ
        /// from the original. SequenceEqual is order-sensitive, so the same members in a different
        /// order also count as a change.
        /// </summary>
        protected virtual bool CanCLose()
        {
            return !string.IsNullOrEmpty(ChatName) &&
                   (!string.Equals(_originalName, ChatName) ||
                   !string.Equals(_originalDescription, ChatDescription) ||
                   !_originalMembers.SequenceEqual(ChatMembers));
        }

        public override string ToString()
        {
            return "AUID" + GetType().Name;
        }
    }
}
