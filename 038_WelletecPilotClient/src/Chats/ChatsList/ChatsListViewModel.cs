/*
 * Keeps a list of chats of chosen kinds, sorted by last message date with the newest first,
 * together with the selection. The constructor subscribes to the repository and asks for the first
 * page. Chat infos from loads and from pushes both go through Notify, which keeps only the listed
 * kinds, places each chat and then retries a pending selection. Selecting a chat not yet in the
 * list stores its id, and the Notify that brings the chat selects it. Selection changes and each
 * Notify are reported to the host. Clear empties the list and then either loads it again or ends
 * the subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Chats.ChatsList
{
    /// <summary>
    /// The chats of the given kinds, newest first, with the selected one(s); the host is told when
    /// the selection changes. Chats changed or created elsewhere come in through the repository.
    /// </summary>
    public class ChatsListViewModel : PropertyChangedBase, IChatsList, IResultListener<INChatInfo>, IListener<INChatInfo>, IDispatchingListener
    {
        /// <summary>
        /// The first load asks for up to this many chats, starting from DateTime.MaxValue.
        /// </summary>
        private const int PageSize = 50;

        private readonly IViewModelContext _viewModelContext;
        private readonly IChatsListHost _host;
        private readonly IProjectionsRepository _repository;
        /// <summary>
        /// Only chats of these kinds are listed by Notify; an empty array lets none through.
        /// </summary>
        private readonly ChatKind[] _chatKinds;
        private ChatItemViewModel _selectedChat;
        /// <summary>
        /// Id to select once its chat arrives; null when nothing is pending.
        /// </summary>
        private Guid? _chatToSelect;
        private bool _canRenameChat;
        private bool _canLeaveChat;
        private bool _isNotifiable;

        public ChatsListViewModel(IViewModelContext viewModelContext, IChatsListHost host, params ChatKind[] chatKinds)
        {
            _viewModelContext = viewModelContext;
            _host = host;
            _chatKinds = chatKinds;
            _repository = viewModelContext.Context.GetRepository();
            // The subscription lasts until Clear is called with isClose.
            _repository.Subscribe(this);
            LoadChats();
        }

        public IContextThreadDispatcher Dispatcher => _viewModelContext.DialogService.UiThreadDispatcher;

        public ObservableCollection<ChatItemViewModel> Chats { get; } = new ObservableCollection<ChatItemViewModel>();

        public ObservableCollection<object> SelectedChats { get; } = new ObservableCollection<object>();

        public ChatItemViewModel SelectedChat
        {
            get => _selectedChat;
            set
            {
                // Setting the same chat again does nothing, so the host is not told twice.
                if (_selectedChat == value)
                    return;

                _selectedChat = value;
                NotifyOfPropertyChange(nameof(SelectedChat));
                _host.OnSelectedChatChanged();
            }
        }

        public bool CanRenameChat => _canRenameChat;
        public bool CanLeaveChat => _canLeaveChat;
        public bool IsNotifiable => _isNotifiable;

        public void SelectChat(Guid chatId)
        {
            var chat = Chats.FirstOrDefault(x => x.Id == chatId);
            if (chat == null)
            {
                // Selected once it is loaded.
                _chatToSelect = chatId;
                return;
            }

            // A chat that is found ends any pending selection.
            _chatToSelect = null;
            SelectedChat = chat;
        }

        public void LoadAndSelectChat(Guid chatId)
        {
            SelectChat(chatId);
            // Asked for only when SelectChat left it pending, that is, the chat is not listed. The
            // result comes through Notify, which selects it; a chat of a kind not listed is never
            // added and stays pending.
            if (_chatToSelect.HasValue)
                _repository.LoadChat(chatId, this);
        }

        public void InvalidateCommands(bool canRenameChat, bool canLeaveChat, bool isNotifiable)
        {
            // The values come from outside and are only stored and raised.
            _canRenameChat = canRenameChat;
            _canLeaveChat = canLeaveChat;
            _isNotifiable = isNotifiable;
            NotifyOfPropertyChange(nameof(CanRenameChat));
            NotifyOfPropertyChange(nameof(CanLeaveChat));
            NotifyOfPropertyChange(nameof(IsNotifiable));
        }

        /// <summary>
        /// Empties the list; a list that is not closed loads its chats again (after a reconnect).
        /// </summary>
        public void Clear(bool isClose = false)
        {
            SelectedChats.Clear();
            Chats.Clear();
            // Setting null tells the host only if a chat was selected.
            SelectedChat = null;
            if (isClose)
            {
                _repository.Unsubscribe(this);
                return;
            }

            // Reloads through the subscription that is still in place.
            LoadChats();
        }

        public void OnChatCreated(INChatInfo chatInfo)
        {
            AddOrUpdate(chatInfo);
            // AddOrUpdate does not apply the kind filter that Notify uses, so a created chat is
            // always listed and then selected.
            SelectChat(chatInfo.Chat.Id);
        }

        public void OnChatRemoved(INChatInfo chatInfo)
        {
            var chat = Chats.FirstOrDefault(x => x.Id == chatInfo.Chat.Id);
            if (chat == null)
                return;

            // The selection is cleared before removal, so the host never sees a removed chat as
            // selected.
            if (chat == SelectedChat)
                SelectedChat = null;
            Chats.Remove(chat);
        }

        public void Notify(IEnumerable<INChatInfo> chatInfos, LoadResultKind loadResultKind)
        {
            Notify(chatInfos);
        }

        public void Notify(IEnumerable<INChatInfo> chatInfos)
        {
            foreach (var chatInfo in chatInfos.Where(x => _chatKinds.Contains(x.Chat.Type)))
                AddOrUpdate(chatInfo);

            // A pending selection is retried after every batch.
            if (_chatToSelect.HasValue)
                SelectChat(_chatToSelect.Value);
            _host.UpdateSelectedTitle();
        }

        private void LoadChats()
        {
            _repository.LoadChats(DateTime.MaxValue, PageSize, this, true);
        }

        /// <summary>
        /// Keeps the list newest first.
        /// </summary>
        private void AddOrUpdate(INChatInfo chatInfo)
        {
            var chat = Chats.FirstOrDefault(x => x.Id == chatInfo.Chat.Id);
            if (chat == null)
            {
                chat = new ChatItemViewModel(chatInfo);
            }
            else
            {
                chat.ChatInfo = chatInfo;
                // An updated chat is taken out and put back, so a newer last message moves it up.
                Chats.Remove(chat);
            }

            var index = 0;
            // The chat goes after every chat with a later or equal date. With dates 12, 10, 10, a
            // new chat dated 10 goes to index 3.
            while (index < Chats.Count && Chats[index].LastMessageDate > chat.LastMessageDate)
                index++;
            Chats.Insert(index, chat);
        }
    }
}
