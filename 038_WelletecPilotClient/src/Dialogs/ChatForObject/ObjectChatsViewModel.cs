/*
 * Lists and manages the chats tied to one object in a tabbed chat view. Construction asks the
 * repository for related chats, with this instance as the listener. Results arrive through Notify,
 * which adds real chats or, when there are none, adds a single placeholder chat for creating one.
 * A real chat arriving drops the virtual placeholder, and OnChatCreated replaces everything with
 * the newly created chat. The selected chat drives the toolbar, activation and display type, and
 * going back online reloads the list. Dispose detaches the handlers and disposes every chat, after
 * which late Notify results are ignored.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.Client.Chats.Chat;
using Welletec.Pilot.Client.Chats.ChatInfo;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Tools.Toolbars;
using Microsoft.Practices.Prism.Commands;
using ConnectionState = Welletec.Pilot.Core.ConnectionState;

namespace Welletec.Pilot.Client.Dialogs.ChatForObject
{
    public class ObjectChatsViewModel : PropertyChangedBase, IResultListener<INChatInfo>, IDispatchingListener, IDisposable, ITitleProvider,
        IChatCreateInteraction, IChatViewXamlDataContext
    {
        private readonly ChatKind _chatKind;
        protected readonly INObject _source;
        private readonly IViewModelContext _viewModelContext;
        private readonly ChatViewDisplayType _displayType;
        protected readonly IProjectionsRepository _repository;
        private bool _isActive;
        private bool _showChatTabHeaders;
        private ChatViewModel _selectedChat;
        private readonly DelegateCommand<ChatViewModel> _selectChatCommand;
        /// <summary>
        /// Rebuilt on every UpdateToolbar call, so the toolbar title follows the current selection.
        /// </summary>
        private ChatHeaderViewModel _selectedItem;
        private readonly IConnectionListener _connectionListener;
        /// <summary>
        /// Set at the end of Dispose; Notify checks it so results that return after disposal add
        /// nothing.
        /// </summary>
        private bool _isDisposed;

        public ObjectChatsViewModel(INObject source, IViewModelContext viewModelContext, ChatViewDisplayType displayType = ChatViewDisplayType.None, ChatKind chatKind = ChatKind.ObjectRelated)
        {
            _chatKind = chatKind;
            _source = source;
            _viewModelContext = viewModelContext;
            _displayType = displayType;
            _repository = viewModelContext.Context.GetRepository();
            _connectionListener = viewModelContext.ConnectionListener;
            _selectChatCommand = new DelegateCommand<ChatViewModel>(SelectChat);
            // Loading starts before the CollectionChanged handler is attached. UpdateToolbar runs
            // last so the toolbar exists even before any chat is selected.
            LoadRelatedChats();

            _connectionListener.ConnectionStateChanged += OnConnectionStateChanged;
            Chats.CollectionChanged += ChatsCollectionChanged;
            UpdateToolbar();
        }

        public ObservableCollection<ChatViewModel> Chats { get; } = new ObservableCollection<ChatViewModel>();

        public ObservableCollection<IToolbarItem> ToolbarItems { get; } = new ObservableCollection<IToolbarItem>();

        public string Title
        {
            // The object's title, then an en dash, then the create-chat caption; ToString returns
            // the same text.
            get { return _source.GetTitle(_repository.GetType(_source.TypeId)) + " – " + Welletec.Pilot.ProjectionsRepository.Properties.Resources.CreateChatCommandCaption; }
        }

        public IContextThreadDispatcher Dispatcher
        {
            get { return _viewModelContext.DialogService.UiThreadDispatcher; }
        }

        public IChatViewXamlChatViewModel Chat
        {
            // Routes through the explicit interface member so both forms of Chat return the same
            // chat.
            get { return ((IChatViewXamlDataContext)this).Chat; }
        }

        IChatViewXamlChatViewModel IChatViewXamlDataContext.Chat
        {
            // Returns the first chat that implements the XAML chat interface, or null when the
            // list is empty; ChatsCollectionChanged raises "Chat" so bindings re-read it.
            get { return Chats.OfType<IChatViewXamlChatViewModel>().FirstOrDefault(); }
        }

        public bool ShowChatTabHeaders
        {
            get
            {
                return _showChatTabHeaders;
            }
            set
            {
                _showChatTabHeaders = value;
                base.NotifyOfPropertyChange(nameof(ShowChatTabHeaders));
            }
        }

        public ChatViewModel SelectedChat
        {
            get { return _selectedChat; }
            set
            {
                // The old selection is deactivated before the new one is activated, so switching
                // tabs leaves the previous chat inactive. The toolbar is rebuilt because its title
                // header wraps a fixed chat instance.
                _selectedChat?.SetIsActive(false);
                _selectedChat = value;
                _selectedChat?.SetIsActive(true);
                NotifyOfPropertyChange(nameof(SelectedChat));
                UpdateToolbar();
                if (_selectedChat != null)
                {
                    _selectedChat.DisplayType = _displayType;
                }
            }
        }

        public bool IsReadonly => false;

        public System.Windows.Input.ICommand SelectChatCommand
        {
            get { return _selectChatCommand; }
        }

        public void SetIsActive(bool isActive)
        {
            _isActive = isActive;
            SelectedChat?.SetIsActive(_isActive);
        }

        public void Notify(IEnumerable<INChatInfo> messages, LoadResultKind loadResultKind)
        {
            // Results that arrive after Dispose are ignored, since the handlers and chats are
            // already torn down.
            if (_isDisposed)
            {
                return;
            }
            var chatInfos = messages.ToList();
            // With no related chats, any chats already shown are kept. Otherwise a placeholder
            // chat is added for the object, and its loader reads messages of _source.Id from
            // DateTime.MinValue in batches of 30.
            if (!chatInfos.Any())
            {
                if (Chats.Any())
                {
                    return;
                }

                var loader = new ThreadSafeBatchMessageLoader(_viewModelContext.Context.GetRepository(),
                    _viewModelContext.DialogService.UiThreadDispatcher, _source.Id, DateTime.MinValue, 30);

                var chatViewModel = CreateNewChatViewModel(_viewModelContext, loader, _source);
                // An override of CreateNewChatViewModel may return null, in which case no
                // placeholder is added.
                if (chatViewModel == null)
                {
                    return;
                }

                Chats.Add(chatViewModel);
                // Only the first chat added is selected automatically; later additions leave the
                // current selection alone.
                if (Chats.Count == 1)
                {
                    SelectedChat = chatViewModel;
                }
            }
            else
            {
                foreach (var chatInfo in chatInfos)
                {
                    // A chat is added unless a non-virtual chat with the same id is present.
                    // Example: if Chats holds only a virtual chat with id 5 and chatInfo has id 5,
                    // All is true and AddChat replaces the virtual chat. If a real chat 5 exists,
                    // the info is skipped here.
                    if (Chats.All(x => x.ChatId != chatInfo.Chat.Id || x.ChatInfoViewModel.IsVirtual))
                    {
                        AddChat(chatInfo);
                    }
                }
            }
        }

        public override string ToString()
        {
            return Title;
        }

        public virtual void Dispose()
        {
            // Handlers are removed before Chats.Clear, so clearing does not run
            // ChatsCollectionChanged.
            _connectionListener.ConnectionStateChanged -= OnConnectionStateChanged;
            Chats.CollectionChanged -= ChatsCollectionChanged;
            foreach (var chatViewModel in Chats)
            {
                chatViewModel.Dispose();
            }
            ToolbarItems.Clear();
            Chats.Clear();
            _isDisposed = true;
        }

        public void OnChatCreated(INChatInfo chatInfo)
        {
            // Clear does not reset _selectedChat, so AddChat can still copy the draft typed into
            // the placeholder. The new chat then becomes the only chat and is selected.
            Chats.Clear();
            AddChat(chatInfo);
        }

        protected virtual ChatViewModel CreateNewChatViewModel(IViewModelContext context, IBatchMessageLoader messageLoader, INObject source)
        {
            // Builds the placeholder chat used when the object has no chats, passing this view
            // model and the chat kind given at construction.
            return new NewObjectChatViewModel(_viewModelContext, source, this, messageLoader, _chatKind);
        }

        protected virtual ChatViewModel CreateChatViewModel(IViewModelContext context, IBatchMessageLoader messageLoader, INChatInfo chatInfo)
        {
            return new ObjectChatViewModel(_viewModelContext, messageLoader, chatInfo);
        }

        protected virtual void LoadRelatedChats()
        {
            // Results come back through Notify, because this instance is passed as the listener.
            _repository.LoadRelatedChats(_source.Id, ChatRelationType.Any, this);
        }

        private void AddChat(INChatInfo chatInfo)
        {
            // An existing non-virtual chat with the same id is updated in place instead of being
            // added twice.
            if (chatInfo != null)
            {
                var existedChatViewModel = Chats.FirstOrDefault(c => c.ChatId == chatInfo.Chat.Id && !c.ChatInfoViewModel.IsVirtual);
                if (existedChatViewModel != null)
                {
                    existedChatViewModel.Update(chatInfo);
                    return;
                }
            }

            // Uses the same batch settings as the placeholder loader: keyed on the chat id,
            // reading from DateTime.MinValue, 30 messages at a time.
            var loader = new ThreadSafeBatchMessageLoader(_viewModelContext.Context.GetRepository(),
                _viewModelContext.DialogService.UiThreadDispatcher,
                chatInfo.Chat.Id, DateTime.MinValue, 30);
            var chatViewModel = CreateChatViewModel(_viewModelContext, loader, chatInfo);

            // Unsent draft text from the selected chat is carried over, so text typed into the
            // placeholder survives its replacement.
            var newMessageText = SelectedChat?.NewMessageText;
            if (!string.IsNullOrEmpty(newMessageText))
            {
                chatViewModel.NewMessageText = newMessageText;
            }

            // Virtual chats are dropped before the add, so a real chat replaces the placeholder.
            // If that empties the list, the new chat is selected below.
            RemoveVirtualChats();

            Chats.Add(chatViewModel);
            if (Chats.Count == 1)
            {
                SelectedChat = chatViewModel;
            }
        }

        private void ChatsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Tab headers appear only with two or more chats.
            ShowChatTabHeaders = Chats.Count > 1;
            NotifyOfPropertyChange("Chat");
        }

        private void UpdateToolbar()
        {
            // The toolbar is rebuilt from scratch on each selection change.
            ToolbarItems.Clear();

            var showChatsButton = new ToolbarMenuButtonItem("AUIDShowChatsButton");
            showChatsButton.WithHeader(Properties.Resources.SelectChatString);
            // The submenu is filled when it opens, from the chats present at that moment; each
            // entry selects its chat through _selectChatCommand.
            showChatsButton.SubmenuRequested += (s, e) =>
            {
                foreach (var chatViewModel in Chats)
                {
                    e.Builder.AddButtonItem("AUIDChatButton")
                        .WithCommand(_selectChatCommand)
                        .WithCommandParameter(chatViewModel)
                        .WithHeader(new ChatHeaderViewModel(chatViewModel));
                }
            };
            showChatsButton.WithIcon(Theme.Icons.Instance.ListIcon);
            ToolbarItems.Add(showChatsButton);
            ToolbarItems.Add(new ToolbarSeparator());
            var selectedChat = new ToolbarContentItem("AUIDSelectedChatTitle");
            // The title header is bound to the current selection; with no selection,
            // ChatHeaderViewModel yields default values.
            _selectedItem = new ChatHeaderViewModel(SelectedChat);
            selectedChat.WithHeader(_selectedItem);
            ToolbarItems.Add(selectedChat);
        }

        private void SelectChat(ChatViewModel obj)
        {
            SelectedChat = obj;
        }

        private void RemoveVirtualChats()
        {
            // Iterates over a copy, because removing from the ObservableCollection while
            // enumerating it would throw.
            foreach (var chatViewModel in Chats.ToList())
            {
                if (chatViewModel.ChatInfoViewModel.IsVirtual)
                {
                    Chats.Remove(chatViewModel);
                }
            }
        }

        private void OnConnectionStateChanged(object sender, ConnectionStateEventArgs e)
        {
            // Only a change to Online triggers a reload; the id check in Notify keeps reloaded
            // chats from being duplicated.
            if (e.State != ConnectionState.Online)
            {
                return;
            }

            LoadRelatedChats();
        }
    }

    /// <summary>
    /// The chat view used inside the object dialog builds no header and does not request focus for
    /// the message input.
    /// </summary>
    class ObjectChatViewModel : ChatViewModel
    {
        public ObjectChatViewModel(IViewModelContext viewModelContext, IBatchMessageLoader messageLoader, INChatInfo chatInfo = null)
            : base(viewModelContext, messageLoader, chatInfo)
        {
        }

        public override bool FocusNewMessageInput
        {
            get { return false; }
        }

        protected override ChatHeader CreateHeader(INChatInfo chatInfo)
        {
            return null;
        }
    }

    class ChatHeaderViewModel : PropertyChangedBase
    {
        private readonly ChatViewModel _chatViewModel;
        public ChatHeaderViewModel(ChatViewModel chatViewModel)
        {
            // With a null chat, every property falls back to its default (null, 0 or false) and no
            // handler is attached.
            if (chatViewModel == null)
            {
                return;
            }
            _chatViewModel = chatViewModel;
            // Any property change on the chat refreshes all header properties.
            _chatViewModel.PropertyChanged += (sender, args) =>
            {
                NotifyOfAllPropertiesChanged();
            };
        }
        public string Created => _chatViewModel?.ChatInfoViewModel?.DescriptionViewModel?.CreatedBy;
        public int UnreadCount => _chatViewModel?.UnreadCount ?? 0;
        public bool HasUnread => _chatViewModel?.HasUnread ?? false;
        public int MembersCount => _chatViewModel?.ChatInfoViewModel?.ChatMembersViewModel?.MembersCount ?? 0;
    }
}
