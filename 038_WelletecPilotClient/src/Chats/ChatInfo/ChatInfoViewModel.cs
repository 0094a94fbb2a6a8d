/*
 * Backs the information panel of a chat, holding child view models for members, message search,
 * attachments, links and description, and creating the members, search and description ones only
 * when first read. Chat updates and member lists are passed on to the members and description
 * children. When the members child reports new members, each new person's main position is given
 * edit rights on the objects attached to the chat, and all changes are applied in one modifier. A
 * balloon then names every object whose rights changed.
 */
namespace Welletec.Pilot.Client.Chats.ChatInfo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Welletec.Pilot.Client.Common;
    using Welletec.Pilot.Common;
    using Welletec.Pilot.ProjectionsRepository;
    using Welletec.Pilot.Core;
    using Welletec.Pilot.DataClasses;
    using Welletec.Pilot.VisualElements.Tools;
    using AttachmentsViewModel = ChatAttachmentsViewModel;
    using NUrlsViewModel = ChatUrlsViewModel;

    public class ChatInfoViewModel : PropertyChangedBase,
                                     IListener<INChatInfo>,
                                     IDispatchingListener
    {
        private readonly Action<Guid> _scrollTo;
        protected readonly IViewModelContext _viewModelContext;
        private readonly INChatInfo _chatInfo;
        protected ChatMembersViewModel _chatMembersViewModel;
        protected MessageSearchViewModel _messageSearchViewModel;
        protected AttachmentsViewModel _chatAttachmentsViewModel;
        protected NUrlsViewModel _chatUrlsViewModel;
        protected ChatDescriptionViewModel _chatDescriptionViewModel;

        public ChatInfoViewModel(IViewModelContext viewModelContext, INChatInfo chatInfo, Action<Guid> scrollTo)
        {
            _scrollTo = scrollTo;
            _viewModelContext = viewModelContext ?? throw new ArgumentNullException(nameof(viewModelContext));
            _chatInfo = chatInfo;
            // Attachments and links view models are built eagerly here, unlike the members, search
            // and description children, which are created on first read.
            _chatAttachmentsViewModel = new AttachmentsViewModel(viewModelContext, _chatInfo.Chat);
            _chatUrlsViewModel = new NUrlsViewModel(viewModelContext);
        }

        public IContextThreadDispatcher Dispatcher => _viewModelContext.DialogService.UiThreadDispatcher;
        public AttachmentsViewModel ChatAttachmentsViewModel => _chatAttachmentsViewModel;

        public ChatMembersViewModel ChatMembersViewModel
        {
            get 
            {
                if (_chatMembersViewModel == null)
                {
                    _chatMembersViewModel = CreateChatMembersViewModel();
                    // The handler is attached only when the child is created, so repeated reads of
                    // the property do not attach it again.
                    _chatMembersViewModel.OnMemberAdded += OnMemberAdded;
                }
                
                return _chatMembersViewModel;
            }
        }
        
        public MessageSearchViewModel MessageSearchViewModel
        {
            get 
            {
                if (_messageSearchViewModel == null)
                {
                    _messageSearchViewModel = new MessageSearchViewModel(
                        _viewModelContext.Context.GetRepository(), 
                        _viewModelContext.DialogService.UiThreadDispatcher,
                        _chatInfo.Chat,
                        () => ChatMembersViewModel.ActualMembers,
                        _scrollTo);
                }

                return _messageSearchViewModel;
            }
        }

        public ChatDescriptionViewModel DescriptionViewModel => _chatDescriptionViewModel ?? (_chatDescriptionViewModel = CreateChatDescriptionViewModel());

        public virtual bool IsVirtual => false;

        /// <summary>
        /// Virtual so a derived view model can supply its own description or members child; the
        /// rename check reads the members field only when the delegate is invoked, not at creation.
        /// </summary>
        protected virtual ChatDescriptionViewModel CreateChatDescriptionViewModel()
        {
            return new ChatDescriptionViewModel(_viewModelContext, _chatInfo.Chat, () => _chatMembersViewModel.CanRenameChat);
        }
        
        protected virtual ChatMembersViewModel CreateChatMembersViewModel()
        {
            return new ChatMembersViewModel(_viewModelContext, _chatInfo.Chat, _chatInfo.Relations);
        }

        private void OnMemberAdded(object sender, IList<int> newMembers)
        {
            var repository = _viewModelContext.Context.GetRepository();
            var backend = repository.AsBackend();

            // Only objects linked to the chat as attachments have their rights raised; other
            // relation types are left alone.
            var chatObjectIds = _chatInfo.Relations
                .Where(x => x.Type == ChatRelationType.Attach)
                .Select(x => x.ObjectId)
                .ToList();

            var modifier = repository.NewModifier();
            HashSet<INObject> changedObjects = new HashSet<INObject>();

            foreach (var personId in newMembers)
            {
                var person = repository.GetPerson(personId);
                
                var mainPersonPosition = person.MainPosition();

                // The async rights call is waited on synchronously, so this handler blocks until
                // it finishes; changes for all new members are staged in the one shared modifier.
                var changed = AccessRightsHelper.ImproveAccessRightsAsync(modifier, backend, chatObjectIds, mainPersonPosition, AccessLevel.Edit).GetAwaiter().GetResult();
                // The set keeps each changed object once even when several new members changed it.
                changed.ForEach(x => changedObjects.Add(x));
            }

            // Apply runs only when at least one change was staged, so when every member already
            // had enough rights nothing is written.
            if (modifier.AnyChanges())
                modifier.Apply();

            if (changedObjects.Any())
            {
                // Builds one line listing each changed object as type name then title, for example
                // with two objects: the resource text, then " T1 Title1", then " , " and " T2
                // Title2".
                string strFormat = "";

                foreach (INObject item in changedObjects)
                {
                    if (string.IsNullOrEmpty(strFormat))
                        strFormat += Properties.Resources.AccessRightsChangedFor;
                    else
                        strFormat += " , ";
                    
                    INType t = repository.GetType(item.TypeId);
                    strFormat = strFormat + " " + t.Name + " " + item.GetTitle(t);
                }

                _viewModelContext.DialogService.ShowBaloon(Properties.Resources.AccessRightsChanged, strFormat, Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Info);
            }

        }

        /// <summary>
        /// Adding or removing a handler goes through the ChatMembersViewModel property, so it
        /// creates the members child if it does not yet exist.
        /// </summary>
        public event EventHandler<ChatCommandsEventArgs> CanExecuteCommandsChanged
        {
            add => ChatMembersViewModel.CanExecuteCommandsChanged += value;
            remove => ChatMembersViewModel.CanExecuteCommandsChanged -= value;
        }

        private int _selectedTabIndex;

        public virtual int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                _selectedTabIndex = value;
                NotifyOfPropertyChange(nameof(SelectedTabIndex));
            }
        }

        public ChatKind ChatKind => _chatInfo.Chat.Type;

        public void Notify(IEnumerable<INChatInfo> e)
        {
            // The input is turned into a list once, so both children receive the same items even
            // if the sequence could only be enumerated once.
            var chatInfos = e.ToList();

            ChatMembersViewModel.Notify(chatInfos);
            DescriptionViewModel.Notify(chatInfos);
        }

        public void LoadMembers(IEnumerable<INChatMember> members)
        {
            ChatMembersViewModel.Load(members);
            // After members load, the description's command state is raised again, since its
            // rename check reads the members child.
            DescriptionViewModel.RaiseCanExecute();
        }

        /// <summary>
        /// Detaches OnMemberAdded before the members child drops its own subscriptions, after the
        /// attachments and links children have done the same.
        /// </summary>
        public void UnsubscribeAll()
        {
            _chatAttachmentsViewModel.UnsubscribeAll();
            _chatUrlsViewModel.UnsubscribeAll();
            _chatMembersViewModel.OnMemberAdded -= OnMemberAdded;
            ChatMembersViewModel.UnsubscribeAll();
        }
    }

}
