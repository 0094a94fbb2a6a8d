/*
 * Keeps the view state of one chat. Update stores the chat info and builds the header and the info
 * panel. For a chat not shown before, it also clears the messages, restores the draft, subscribes
 * to message and member updates and asks the repository for the newest page. Messages and members
 * then arrive through the two Notify methods. These skip other chats, attach edits and other
 * related messages to the messages they refer to, and keep the list ordered by date. The commands
 * share the selected, reply and edited message, so starting a reply ends an edit and the reverse,
 * and SendNewMessage chooses edit, reply or plain send from that state. Dispose stores the draft,
 * stops the loader and drops the subscriptions Update made.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Client.Chats.ChatInfo;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Chats.Chat
{
    /// <summary>
    /// One chat: its messages (loaded from the repository, older ones through the batch loader when a
    /// message is looked for), the new message box with reply and edit, reactions, who is typing, the
    /// header and the info panel.
    /// </summary>
    public class ChatViewModel : PropertyChangedBase, IChatViewModel, IChatViewXamlChatViewModel, IResultListener<INMessage>,
        IResultListener<INChatMember>, IDispatchingListener, IDisposable
    {
        /// <summary>
        /// Number of newest messages asked for when a chat is first shown.
        /// </summary>
        private const int PageSize = 30;
        /// <summary>
        /// RecentReactions keeps at most this many emojis, the most recently added first.
        /// </summary>
        private const int RecentReactionsCount = 8;

        protected readonly IViewModelContext _viewModelContext;
        protected readonly IProjectionsRepository _repository;
        protected readonly DelegateCommand _sendNewMessageCommand;
        protected readonly TypingMessageViewModel _typingMessageViewModel;
        /// <summary>
        /// Null until a chat arrives through the constructor or Update; IsInitialized and ChatId
        /// both read it.
        /// </summary>
        protected INChatInfo _chatInfo;

        /// <summary>
        /// May be null, since the first constructor passes none; then Update skips the reset and
        /// ScrollToMessage cannot look past the loaded messages.
        /// </summary>
        private readonly IBatchMessageLoader _messageLoader;
        private readonly int _personId;
        /// <summary>
        /// Drafts keyed by chat id: saved on Dispose, loaded when a chat is first shown, removed
        /// after sending.
        /// </summary>
        private readonly UnsentMessagesContext _unsentMessagesContext = new UnsentMessagesContext();
        /// <summary>
        /// Members of the current chat, merged by person id; each ChatMessage reads this same list
        /// through a delegate, so later merges are visible to messages already created.
        /// </summary>
        private readonly List<INChatMember> _members = new List<INChatMember>();
        private readonly List<string> _recentReactions = new List<string>();
        private readonly DelegateCommand _replyMessageCommand;
        private readonly DelegateCommand _editMessageCommand;
        private ChatInfoViewModel _chatInfoViewModel;
        private ChatHeader _header;
        private ChatMessage _replyMessage;
        private ChatMessage _editedMessage;
        private ChatMessage _selectedMessage;
        private string _newMessageText;
        private bool _isActive;
        private ChatViewDisplayType _displayType = ChatViewDisplayType.ShowHeader | ChatViewDisplayType.ShowInfoPanel;
        /// <summary>
        /// The chat whose subscriptions are active, Guid.Empty when none. It is kept apart from
        /// ChatId because Update replaces _chatInfo before it unsubscribes, so Unsubscribe still
        /// needs the old id.
        /// </summary>
        private Guid _subscribedChatId;

        public event EventHandler<ChatCommandsEventArgs> CanExecuteCommandsChanged;

        public ChatViewModel(IViewModelContext viewModelContext, INChatInfo chatInfo)
            : this(viewModelContext, null, chatInfo)
        {
        }

        public ChatViewModel(IViewModelContext viewModelContext, IBatchMessageLoader messageLoader, INChatInfo chatInfo = null)
        {
            _viewModelContext = viewModelContext ?? throw new ArgumentNullException(nameof(viewModelContext));
            _repository = viewModelContext.Context.GetRepository();
            _messageLoader = messageLoader;
            // Fetched once; AddOrUpdateMessage compares message creators with it to mark the
            // current person's messages.
            _personId = _repository.CurrentPerson().Id;
            _typingMessageViewModel = new TypingMessageViewModel(_repository, viewModelContext.DialogService.UiThreadDispatcher);
            AttachmentsManager = new ChatAttachmentsManager(viewModelContext);

            _sendNewMessageCommand = new DelegateCommand(SendNewMessage, CanSendNewMessage);
            // Reply needs a selected message and a loaded chat; edit is allowed only on the
            // current person's own message that is not read-only.
            _replyMessageCommand = new DelegateCommand(() => ReplyMessage(SelectedMessage), () => SelectedMessage != null && IsInitialized);
            _editMessageCommand = new DelegateCommand(() => EditMessage(SelectedMessage), () => SelectedMessage != null && SelectedMessage.IsYourMessage && !SelectedMessage.IsReadOnly);
            CancelReplyMessageCommand = new DelegateCommand(() => ReplyMessage(null));
            CancelActionCommand = new DelegateCommand(CancelAction);
            CopyMessageCommand = new DelegateCommand(() => ClipboardHandler.SetText(SelectedMessage?.Text ?? string.Empty), () => SelectedMessage != null);
            // Typing notices go out only once a chat is loaded.
            TypingCommand = new DelegateCommand(() => { if (IsInitialized) _repository.TypingMessage(ChatId); });

            // Without chat info the view model stays uninitialized until Update is called.
            if (chatInfo != null)
            {
                Update(chatInfo);
            }
        }

        public IContextThreadDispatcher Dispatcher => _viewModelContext.DialogService.UiThreadDispatcher;

        public ObservableCollection<ChatMessage> Messages { get; } = new ObservableCollection<ChatMessage>();

        /// <summary>
        /// Guid.Empty before a chat is loaded, so any real chat passed to Update counts as new.
        /// </summary>
        public Guid ChatId => _chatInfo?.Chat.Id ?? Guid.Empty;

        public bool IsInitialized => _chatInfo != null;

        public ChatKind ChatKind { get; protected set; }

        public ChatKind GetChatKind() => ChatKind;

        public virtual bool FocusNewMessageInput => true;

        public virtual bool IsEmpty => !Messages.Any();

        /// <summary>
        /// Computed on each read, so Notify raises the change for it and for HasUnread by hand.
        /// </summary>
        public int UnreadCount => Messages.Count(x => !x.IsReadByMe);

        public bool HasUnread => UnreadCount > 0;

        public ChatAttachmentsManager AttachmentsManager { get; }

        IChatViewXamlAttachmentsManager IChatViewXamlChatViewModel.AttachmentsManager => AttachmentsManager;

        public TypingMessageViewModel TypingMessageViewModel => _typingMessageViewModel;

        public INewMessageFocusWaiter NewMessageFocusWaiter { get; set; }

        public IReactionPicker ReactionPicker { get; set; }

        public IReadOnlyList<string> RecentReactions => _recentReactions;

        public ChatHeader Header
        {
            get => _header;
            private set
            {
                _header = value;
                NotifyOfPropertyChange(nameof(Header));
            }
        }

        public ChatInfoViewModel ChatInfoViewModel
        {
            get => _chatInfoViewModel;
            protected set
            {
                // Moves the CanExecuteCommandsChanged handler from the old panel to the new one,
                // so only the panel being shown forwards its command state.
                if (_chatInfoViewModel != null)
                    _chatInfoViewModel.CanExecuteCommandsChanged -= OnCanExecuteCommandsChanged;
                _chatInfoViewModel = value;
                if (_chatInfoViewModel != null)
                    _chatInfoViewModel.CanExecuteCommandsChanged += OnCanExecuteCommandsChanged;
                NotifyOfPropertyChange(nameof(ChatInfoViewModel));
            }
        }

        public ChatViewDisplayType DisplayType
        {
            get => _displayType;
            set
            {
                _displayType = value;
                NotifyOfPropertyChange(nameof(DisplayType));
            }
        }

        public ChatMessage SelectedMessage
        {
            get => _selectedMessage;
            set
            {
                _selectedMessage = value;
                NotifyOfPropertyChange(nameof(SelectedMessage));
                // Whether reply and edit are available depends on the selection.
                _replyMessageCommand.RaiseCanExecuteChanged();
                _editMessageCommand.RaiseCanExecuteChanged();
            }
        }

        public ChatMessage ReplyMessageItem
        {
            get => _replyMessage;
            private set
            {
                _replyMessage = value;
                NotifyOfPropertyChange(nameof(ReplyMessageItem));
            }
        }

        public ChatMessage EditedMessage
        {
            get => _editedMessage;
            private set
            {
                _editedMessage = value;
                NotifyOfPropertyChange(nameof(EditedMessage));
            }
        }

        public string NewMessageText
        {
            get => _newMessageText;
            set
            {
                _newMessageText = value;
                NotifyOfPropertyChange(nameof(NewMessageText));
                // Send is enabled only while the text has a non-whitespace character.
                _sendNewMessageCommand.RaiseCanExecuteChanged();
            }
        }

        public ICommand SendNewMessageCommand => _sendNewMessageCommand;
        public ICommand ReplyMessageCommand => _replyMessageCommand;
        public ICommand EditMessageCommand => _editMessageCommand;
        public ICommand CancelReplyMessageCommand { get; }
        public ICommand CancelActionCommand { get; }
        public ICommand CopyMessageCommand { get; }
        public ICommand TypingCommand { get; }

        /// <summary>
        /// Shows the chat: header, info panel, draft, subscriptions and the first page of messages.
        /// A chat already shown only passes the new info to its info panel.
        /// </summary>
        public void Update(INChatInfo chatInfo)
        {
            if (chatInfo == null)
                return;

            // Taken before OnChatLoaded replaces _chatInfo, because ChatId reads the new chat
            // afterwards.
            var isNewChat = chatInfo.Chat.Id != ChatId;
            OnChatLoaded(chatInfo);
            Header = CreateHeader(chatInfo);

            // The panel is created once and later infos are only passed to it; it gets
            // ScrollToMessage so it can select a message here.
            if (ChatInfoViewModel == null)
                ChatInfoViewModel = new ChatTabsViewModel(_viewModelContext, chatInfo, ScrollToMessage);
            else
                ChatInfoViewModel.Notify(new[] { chatInfo });

            // Same chat again: messages, draft and subscriptions stay as they are.
            if (!isNewChat)
                return;

            Unsubscribe();
            // The old chat's messages and loader state go before the new chat's messages arrive.
            Messages.Clear();
            _messageLoader?.Reset();

            var draft = _unsentMessagesContext.Load(ChatId);
            // The draft fills the box only when it is empty, so text already typed is kept; Item1
            // is the stored text.
            if (draft != null && string.IsNullOrEmpty(NewMessageText))
                NewMessageText = draft.Item1;

            _subscribedChatId = ChatId;
            // The casts choose the Subscribe overload, so this object is registered both as
            // message listener and as member listener.
            _repository.Subscribe(ChatId, (IResultListener<INMessage>)this);
            _repository.Subscribe(ChatId, (IResultListener<INChatMember>)this);
            _repository.LoadChatMembers(ChatId, this);
            // Asks for the newest PageSize (30) messages over the whole date range; they come back
            // through Notify.
            _repository.LoadMessages(ChatId, DateTime.MinValue, DateTime.MaxValue, DateTime.MaxValue, PageSize, this);
            // The attachments load is not awaited, so Update returns at once.
            _ = ChatAttachmentsLoadAsync(chatInfo);
        }

        public void SetIsActive(bool isActive)
        {
            // Becoming active marks messages read; while active, Notify does the same for each new
            // batch.
            _isActive = isActive;
            if (_isActive)
                MarkAsRead();
        }

        public void ToggleReaction(ChatMessage message, string emoji)
        {
            if (message == null || string.IsNullOrEmpty(emoji) || !IsInitialized)
                return;

            // A toggle: an emoji already among mine is removed, otherwise it is added. Only an
            // added emoji moves to the front of the recent list; with 8 recent emojis, adding a
            // new one drops the last.
            var myReactions = message.GetMyReactions().ToList();
            if (!myReactions.Remove(emoji))
            {
                myReactions.Add(emoji);
                _recentReactions.Remove(emoji);
                _recentReactions.Insert(0, emoji);
                if (_recentReactions.Count > RecentReactionsCount)
                    _recentReactions.RemoveAt(_recentReactions.Count - 1);
                NotifyOfPropertyChange(nameof(RecentReactions));
            }

            // The full set of my reactions after the toggle is sent, not just the one change.
            _repository.NewMessageModifier().SendReactionMessage(ChatId, message.Id, myReactions);
        }

        public void PickReaction(ChatMessage message)
        {
            // Without a picker nothing happens.
            ReactionPicker?.PickReaction(emoji => ToggleReaction(message, emoji));
        }

        public void Notify(IEnumerable<INMessage> messages, LoadResultKind loadResultKind)
        {
            // Messages of other chats are skipped. The rest are handled oldest first, by server
            // date or local date when there is none, so within one batch a message dated earlier
            // is in Messages before a later message that refers to it.
            foreach (var message in messages.Where(x => x.ChatId == ChatId).OrderBy(x => x.ServerDate ?? x.LocalDate))
                AddOrUpdateMessage(message);

            // IsEmpty, UnreadCount and HasUnread are computed, so their changes are raised here.
            NotifyOfPropertyChange(nameof(IsEmpty));
            NotifyOfPropertyChange(nameof(UnreadCount));
            NotifyOfPropertyChange(nameof(HasUnread));
            if (_isActive)
                MarkAsRead();
        }

        public void Notify(IEnumerable<INChatMember> members, LoadResultKind loadResultKind)
        {
            // Members of other chats are ignored, and a batch without any changes nothing.
            var list = members.Where(x => x.ChatId == ChatId).ToList();
            if (!list.Any())
                return;

            // A new record for a person replaces the old one; the whole merged list goes to the
            // info panel.
            _members.RemoveAll(m => list.Any(x => x.PersonId == m.PersonId));
            _members.AddRange(list);
            ChatInfoViewModel?.LoadMembers(_members);
        }

        public virtual void Dispose()
        {
            // The draft is stored only for a loaded chat, always with an empty attachment list.
            if (IsInitialized)
                _unsentMessagesContext.Save(ChatId, NewMessageText, new List<Guid>());
            _messageLoader?.Stop();
            Unsubscribe();
            if (_chatInfoViewModel != null)
            {
                _chatInfoViewModel.CanExecuteCommandsChanged -= OnCanExecuteCommandsChanged;
                _chatInfoViewModel.UnsubscribeAll();
            }
        }

        /// <summary>
        /// Stores the loaded chat and refreshes whatever depends on it.
        /// </summary>
        protected virtual void OnChatLoaded(INChatInfo loaded)
        {
            _chatInfo = loaded;
            NotifyOfPropertyChange(nameof(IsInitialized));
            // Send is re-evaluated because it needs a loaded chat, and the typing view model is
            // moved to the new chat id.
            _sendNewMessageCommand?.RaiseCanExecuteChanged();
            _typingMessageViewModel.AssignChatId(ChatId);

            ChatKind = loaded.Chat.Type;
        }

        /// <summary>
        /// A chat about an object shows that object; other chats have no header.
        /// </summary>
        protected virtual ChatHeader CreateHeader(INChatInfo chatInfo)
        {
            // Relations may be null; only the first relation of type Relation gives the header
            // object.
            var source = chatInfo.Relations?.FirstOrDefault(x => x.Type == ChatRelationType.Relation);
            return source == null ? null : new ObjectChatHeader(_viewModelContext, source.ObjectId);
        }

        protected virtual bool CanSendNewMessage()
        {
            // The text check is kept apart so an override of CanSendNewMessage can reuse it.
            return IsInitialized && CanSendNewMessageCore();
        }

        protected bool CanSendNewMessageCore()
        {
            return !string.IsNullOrWhiteSpace(NewMessageText);
        }

        /// <summary>
        /// Sends the box's text as an edit of the edited message, a reply to the replied one, or a new
        /// message, and clears the box and the stored draft.
        /// </summary>
        protected virtual void SendNewMessage()
        {
            var text = NewMessageText;
            // Messages are always sent from here without attachments.
            var attachmentIds = new List<Guid>();
            var modifier = _repository.NewMessageModifier();
            // An edit takes priority over a reply. ReplyMessage and EditMessage each clear the
            // other, so normally only one is set.
            if (EditedMessage != null)
                modifier.SendEditTextMessage(ChatId, EditedMessage.Id, text, attachmentIds, true);
            else if (ReplyMessageItem != null)
                modifier.SendReplyTextMessage(ChatId, ReplyMessageItem.Id, text, attachmentIds, true);
            else
                modifier.SendTextMessage(ChatId, text, attachmentIds, true);

            // Clearing the text also re-evaluates Send, and the draft is removed so the sent text
            // does not come back when the chat is shown again.
            EditedMessage = null;
            ReplyMessageItem = null;
            NewMessageText = string.Empty;
            _unsentMessagesContext.Remove(ChatId);
            NewMessageFocusWaiter?.FocusNewMessageInput();
        }

        private void ReplyMessage(ChatMessage message)
        {
            // A reply ends any edit. Passing null, as the cancel command does, clears the reply
            // and does not focus the input.
            EditedMessage = null;
            ReplyMessageItem = message;
            if (message != null)
                NewMessageFocusWaiter?.FocusNewMessageInput();
        }

        private void EditMessage(ChatMessage message)
        {
            // Editing puts the message's text in the box; this replaces whatever was typed before.
            ReplyMessageItem = null;
            EditedMessage = message;
            NewMessageText = message?.Text;
            NewMessageFocusWaiter?.FocusNewMessageInput();
        }

        private void CancelAction()
        {
            // The box is cleared only when an edit is cancelled, because it then holds the edited
            // text; text typed for a reply stays.
            if (EditedMessage != null)
                NewMessageText = string.Empty;
            EditedMessage = null;
            ReplyMessageItem = null;
        }

        /// <summary>
        /// A message of this chat is added once; a message about another one (edit, reaction, read,
        /// reply) goes to it.
        /// </summary>
        private void AddOrUpdateMessage(INMessage message)
        {
            // A message already in the list only has its status updated.
            var existing = Messages.FirstOrDefault(x => x.Id == message.Id);
            if (existing != null)
            {
                existing.UpdateStatus(message);
                return;
            }

            // A related message that is not an answer never becomes an item of its own. It goes to
            // the message it refers to and is dropped if that message is not loaded; an edit also
            // makes the target show its new text.
            if (message.RelatedMessageId.HasValue && message.Type != MessageType.MessageAnswer)
            {
                var related = Messages.FirstOrDefault(x => x.Id == message.RelatedMessageId.Value);
                related?.AddRelatedMesage(message);
                if (related != null && message.Type == MessageType.EditTextMessage)
                    ShowText(related);
                return;
            }

            // The server date is preferred and shown in local time; it also fixes the message's
            // place in the list.
            var date = (message.ServerDate ?? message.LocalDate).ToLocalTime();
            var chatMessage = new ChatMessage(this, message, _personId, () => _members, _viewModelContext, ScrollToMessage)
            {
                Id = message.Id,
                AuthorId = message.CreatorId,
                Author = _repository.GetPerson(message.CreatorId).DisplayName,
                IsYourMessage = message.CreatorId == _personId,
                DateTime = date,
                SortingDateTime = date
            };
            ShowText(chatMessage);

            // An answer links to the replied message only if that one is already loaded; otherwise
            // the link stays null.
            if (message.RelatedMessageId.HasValue)
                chatMessage.RepliedMessage = Messages.FirstOrDefault(x => x.Id == message.RelatedMessageId.Value);

            // The new message goes after every message with an equal or earlier time, so equal
            // times keep their arrival order. With 10:00, 10:05, 10:05 in the list, a new 10:05
            // goes to index 3.
            var index = 0;
            while (index < Messages.Count && Messages[index].SortingDateTime <= chatMessage.SortingDateTime)
                index++;
            Messages.Insert(index, chatMessage);
        }

        /// <summary>
        /// A text message shows the text, markdown flag and attachments of its latest edit, or its own.
        /// </summary>
        private static void ShowText(ChatMessage chatMessage)
        {
            // Only text messages and answers carry text data.
            if (chatMessage.Type != MessageType.TextMessage && chatMessage.Type != MessageType.MessageAnswer)
                return;

            // The latest edit by server or local date wins; with no edit, the message's own data
            // is used.
            var lastEdit = chatMessage.RelatedMessages.Where(x => x.Type == MessageType.EditTextMessage).OrderBy(x => x.ServerDate ?? x.LocalDate).LastOrDefault();
            var data = (lastEdit ?? chatMessage.Message).GetMessageData<DTextMessageData>();
            chatMessage.Text = data.Text;
            // Markdown is assumed when the flag is absent.
            chatMessage.IsMarkdown = data.IsMarkdown ?? true;
            chatMessage.IsReadOnly = data.IsReadOnly;
            // Deleted attachments are not shown.
            chatMessage.AddAttachments(data.Attachments.Where(x => !x.IsDeleted).Select(x => x.ObjectId).ToList());
        }

        /// <summary>
        /// Selects the message; one not loaded yet is looked for page by page through the loader.
        /// </summary>
        private void ScrollToMessage(Guid messageId)
        {
            var message = Messages.FirstOrDefault(x => x.Id == messageId);
            if (message != null)
            {
                SelectedMessage = message;
                return;
            }

            // Without a loader, or while it is busy, a message not in Messages is not searched
            // for.
            if (_messageLoader == null || _messageLoader.IsLoading)
                return;

            // The loader gets this view model as listener, so the pages it finds come in through
            // Notify. The callback then selects the message, or sets the selection to null if it
            // is still not there.
            _messageLoader.FindMessage(this, messageId, () => SelectedMessage = Messages.FirstOrDefault(x => x.Id == messageId));
        }

        private void MarkAsRead()
        {
            // Only the last unread message in list order is sent as read.
            var last = Messages.LastOrDefault(x => !x.IsReadByMe);
            if (last == null || !IsInitialized)
                return;

            _repository.NewMessageModifier().SendReadMessage(ChatId, last.Id);
        }

        private async System.Threading.Tasks.Task ChatAttachmentsLoadAsync(INChatInfo chatInfo)
        {
            // Only attachment relations that are not deleted are loaded.
            await AttachmentsManager.LoadAttachmentsAsync(chatInfo.Relations.Where(x => x.Type == ChatRelationType.Attach && !x.IsDeleted));
        }

        private void OnCanExecuteCommandsChanged(object sender, ChatCommandsEventArgs e)
        {
            // Re-raised with this view model as sender.
            CanExecuteCommandsChanged?.Invoke(this, e);
        }

        private void Unsubscribe()
        {
            // With no subscribed chat there is nothing to undo; resetting the id makes a second
            // call do nothing.
            if (_subscribedChatId == Guid.Empty)
                return;

            _repository.Unsubscribe(_subscribedChatId, (IResultListener<INMessage>)this);
            _repository.Unsubscribe(_subscribedChatId, (IResultListener<INChatMember>)this);
            _subscribedChatId = Guid.Empty;
        }

        /// <summary>
        /// What a text message shows: its text, whether it is markdown, its attachments and whether
        /// it is the message's own (latest) text.
        /// </summary>
        public class MessageDisplayContent
        {
            public MessageDisplayContent(string text, bool isMarkdown, List<Guid> attachments, bool isActual)
            {
                Text = text;
                IsMarkdown = isMarkdown;
                Attachments = attachments;
                IsActual = isActual;
            }

            public string Text { get; }
            public bool IsMarkdown { get; }
            public List<Guid> Attachments { get; }
            public bool IsActual { get; }
        }
    }
}
