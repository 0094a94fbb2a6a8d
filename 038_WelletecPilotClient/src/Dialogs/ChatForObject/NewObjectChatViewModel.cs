/*
 * Backs a chat view for an object that has no chat yet. The constructor builds a temporary chat
 * info and proposes members: the current person as admin, the object creator, and persons holding
 * positions named in the object's org-unit attributes. It also starts a ChatCreationListener so
 * that a chat created elsewhere is picked up. Sending the first message, or OnMessageGenerated,
 * builds the real chat through ObjectChatCreator from the members and description edited in the
 * info panel. In each case the result is passed to IChatCreateInteraction.OnChatCreated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Chats.Chat;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Dialogs.ChatForObject
{
    /// <summary>
    /// Класс для создания чата. Переключает интерфейс из "без чата" в "с чатом" в случае успеха
    /// </summary>
    public class NewObjectChatViewModel : ChatViewModel, IMessageGeneratedInteraction
    {
        private readonly INObject _source;
        private readonly IChatCreateInteraction _chatCreateInteraction;
        private readonly ChatCreationListener _chatCreationListener;
        public override bool FocusNewMessageInput => false;
        public NewObjectChatViewModel(IViewModelContext viewModelContext, INObject source, IChatCreateInteraction chatCreateInteraction,
            IBatchMessageLoader messageLoader, ChatKind chatKind) : base(viewModelContext, messageLoader)
        {
            _source = source;
            _chatCreateInteraction = chatCreateInteraction;
           
            var tempChatInfo = CreateTempChatInfo(source, chatKind);
            // ChatInfoViewModel must exist before LoadMembers, which pushes the proposed members
            // into it.
            ChatInfoViewModel = new VirtualChatInfoViewModel(viewModelContext, tempChatInfo, this);

            Update(tempChatInfo);

            LoadMembers(viewModelContext, source, tempChatInfo);
            // The listener's callback is InitializeChat, so a chat created for this object by
            // someone else is reported the same way as one created here.
            _chatCreationListener = new ChatCreationListener(_source, _repository, viewModelContext.DialogService.UiThreadDispatcher, InitializeChat);
            _chatCreationListener.Start();
         }

        /// <summary>
        /// Default wiring: a thread-safe loader keyed by the object id, starting from
        /// DateTime.MinValue, and the ObjectRelated chat kind.
        /// </summary>
        public NewObjectChatViewModel(IViewModelContext viewModelContext, INObject source, IChatCreateInteraction chatCreateInteraction)
            : this(viewModelContext, source, chatCreateInteraction, new ThreadSafeBatchMessageLoader(viewModelContext.Context.GetRepository(),
                viewModelContext.DialogService.UiThreadDispatcher, source.Id, DateTime.MinValue, 30), ChatKind.ObjectRelated)
        {
        }

        public override bool IsEmpty => true;

        /// <summary>
        /// Swaps in the real chat. It re-raises IsInitialized, re-evaluates whether sending is
        /// allowed, points the typing indicator at the new chat id, and fixes the kind to
        /// ObjectRelated whatever kind the view model was built with.
        /// </summary>
        protected override void OnChatLoaded(INChatInfo loaded)
        {
            _chatInfo = loaded;
            NotifyOfPropertyChange(nameof(IsInitialized));
            _sendNewMessageCommand?.RaiseCanExecuteChanged();
            _typingMessageViewModel.AssignChatId(ChatId);

            ChatKind = ChatKind.ObjectRelated;
        }

        protected override void SendNewMessage()
        {
            // The chat is created and applied with Update before base.SendNewMessage, so the first
            // message goes to the real chat rather than the temporary one.
            var chatInfo = CreateChatCore();
            Update(chatInfo);
            base.SendNewMessage();
            _chatCreateInteraction.OnChatCreated(chatInfo);
        }

        protected virtual void LoadMembers(IViewModelContext viewModelContext, INObject sourceObject, INChatInfo info)
        {
            var repo = viewModelContext.Context.GetRepository();
            var currentPerson = repo.CurrentPerson();
            var members = new HashSet<INChatMember>();
            var member = new DChatMember() { PersonId = currentPerson.Id, IsAdmin = true, ChatId = info.Chat.Id };
            members.Add(member);
            // The creator is added only when they are not the current person, who was already
            // added as admin.
            if (currentPerson.Id != sourceObject.CreatorId)
            {

                // The creator becomes an admin only in an ObjectRelated chat; org-unit members
                // follow the same rule.
                var memberCreator = new DChatMember() { PersonId = sourceObject.CreatorId, ChatId = info.Chat.Id, IsAdmin = _chatInfo.Chat.Type == ChatKind.ObjectRelated};
                members.Add(memberCreator);
            }
            GetObjectMembers(repo, sourceObject, info).ForEach(x => members.Add(x));
            ChatInfoViewModel.LoadMembers(members);
        }

        private  List<DChatMember> GetObjectMembers(IProjectionsRepository repo, INObject sourceObject, INChatInfo info)
        {
            var list = new List<DChatMember>();

            // If the object's type is not found in the metadata, no org-unit members are proposed.
            var objType = repo.GetMetadata().Types.FirstOrDefault(x => x.Id == sourceObject.TypeId);
            if (objType == null) return list;

            foreach (var attr in objType.Attributes.Where(x => x.Type == MAttrType.OrgUnit))
            {
                // Only OrgUnit attributes that the object actually has, and that hold an integer
                // array, contribute. For example, the value [5, 7], where unit 5 is a position
                // held by person 12 and unit 7 is not a position, yields one member, person 12.
                if (sourceObject.Attributes.TryGetValue(attr.Name, out var dVal) && dVal.ArrayIntValue != null)
                    foreach (var orgUnitId in dVal.ArrayIntValue)
                    {
                        var unit = _repository.GetOrganisationUnit(orgUnitId);
                        if (unit.Kind == OrgUnitKind.Position)
                        {
                            if (unit.Person > 0)
                            {
                                var newChatMember = new DChatMember()
                                    { PersonId = unit.Person, ChatId = info.Chat.Id, IsAdmin = _chatInfo.Chat.Type == ChatKind.ObjectRelated };
                                list.Add(newChatMember);
                            }
                        }
                    }
            }
            return list;
        }

        /// <summary>
        /// An ObjectRelated chat reuses the object's id as its chat id, so that id can be derived
        /// from the object; other kinds get a fresh random id.
        /// </summary>
        protected Guid GetNewChatId(ChatKind kind)
        {
            if (kind == ChatKind.ObjectRelated)
                return _source.Id;

            // иначе генерим рандомный
            return Guid.NewGuid();
        }

        protected virtual INChatInfo CreateTempChatInfo(INObject source, ChatKind chatKind)
        {
            // The temporary chat is named after the object's title and lists the current person as
            // creator.
            var chat = new DChat
            {
                Id = GetNewChatId(chatKind),
                Type = chatKind,
                Name = source.GetTitle(_repository.GetType(source.TypeId)),
                CreatorId = _repository.CurrentPerson().Id,
                CreationDateUtc = DateTime.UtcNow
            };

            return new DChatInfo
            {
                Chat = chat,
                Relations = new List<DChatRelation>
                {
                    new DChatRelation
                    {
                        ObjectId = source.Id,
                        Type = ChatRelationType.Relation
                    }
                }
            };
        }

        /// <summary>
        /// Creates the chat without sending a message through the base class and reports it right
        /// away.
        /// </summary>
        public void OnMessageGenerated()
        {
            var chatInfo = CreateChatCore();
            _chatCreateInteraction.OnChatCreated(chatInfo);
        }

        private INChatInfo CreateChatCore()
        {
            // The current person is left out of the list passed to ObjectChatCreator, which
            // receives the chat id, name, description and kind from the temporary chat and the
            // info panel.
            var actualChatMembers = ChatInfoViewModel.ChatMembersViewModel.ActualMembers.Where(x => x.PersonId != _repository.CurrentPerson().Id);
            var chatName = ChatInfoViewModel.DescriptionViewModel.ChatName;
            var chatDescription = ChatInfoViewModel.DescriptionViewModel.ChatDescription;

            var objectChatCreator = new ObjectChatCreator(_repository);
            return objectChatCreator.CreateChat(_source.Id, _chatInfo.Chat.Id, chatName, chatDescription, actualChatMembers, _chatInfo.Chat.Type);
        }

        /// <summary>
        /// Callback from ChatCreationListener; if no chat is passed, nothing is reported.
        /// </summary>
        private void InitializeChat(IEnumerable<INChatInfo> chatInfos)
        {
            var chat = chatInfos.FirstOrDefault();
            if (chat != null)
            {
                _chatCreateInteraction.OnChatCreated(chat);
            }
        }
    }
}
