/*
 * Runs text searches over one chat's messages against a local and a remote source and shows the
 * merged hits, newest first, as SearchMessage items. SearchWithString resets state, stamps a new
 * search id, builds a query that requires every word, and fires one remote and one local request.
 * Results return through the MessageSearchResult Notify, which drops stale ids, merges hits found
 * by both sources and records each id per source. Those per-source id sets, compared with each
 * batch's TotalHits, decide whether scrolling down may fetch more and when the remote loading flag
 * is cleared. A subscription to the chat's message stream attaches later replies and edits to
 * results already shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Welletec.Pilot.ClientCore.Search;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.LocalStorage.Messages;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Theme.Tools;
using ScrollDirection = Welletec.Pilot.BimViewer.Controls.Tools.Behaviors.ScrollDirection;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Client.Chats.Chat;

namespace Welletec.Pilot.Client.Chats.ChatInfo
{
    public class MessageSearchViewModel : PropertyChangedBase, ICompactTabItem, IResultListenerNonCollection<MessageSearchResult>, IResultListener<INMessage>
    {
        /// <summary>
        /// Upper bound on hits per request; the remote id count is also checked against it to tell
        /// when a remote batch has finished.
        /// </summary>
        private const int BATCH_SIZE = 50;

        private readonly CollectionViewSource _messagesViewSource = new CollectionViewSource();
        private readonly ObservableCollection<SearchMessage> _messages = new ObservableCollection<SearchMessage>();
        /// <summary>
        /// Ids delivered so far by each source: a hit found by both sources appears once, and each
        /// set's Count is compared with that source's TotalHits to tell whether more remain.
        /// </summary>
        private readonly HashSet<Guid> _messagesIdsRemote = new HashSet<Guid>();
        private readonly HashSet<Guid> _messagesIdsLocal = new HashSet<Guid>();
        private readonly IProjectionsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly INChat _chat;
        private readonly Action<Guid> _scrollTo;
        private readonly DelegateCommand<string> _searchCommand;
        private readonly Func<IEnumerable<INChatMember>> _getMembersFunc;

        private string _searchString;
        /// <summary>
        /// Id and query text of the current search; results carrying another id are ignored, and
        /// follow-up pages reuse both.
        /// </summary>
        private (Guid, string) _activeSearch;
        private bool _canSearchLocal = true;
        private bool _canSearchRemote = true;
        private readonly ICommand _searchMoreCommand;
        private ScrollDirection _canSearchMore;
        private bool _isLoadingRemote;

        public MessageSearchViewModel(IProjectionsRepository repository, IContextThreadDispatcher dispatcher, INChat chat, Func<IEnumerable<INChatMember>> getMembersFunc, Action<Guid> scrollTo)
        {
            _repository = repository;
            _dispatcher = dispatcher;
            _chat = chat;
            _scrollTo = scrollTo;
            _getMembersFunc = getMembersFunc;
            // Routes this chat's incoming messages to the IResultListener<INMessage> Notify, so
            // replies and edits reach results already shown.
            repository.Subscribe(chat.Id, this);
            _searchCommand = new DelegateCommand<string>(SearchWithString, CanSearch);
            _messagesViewSource.Source = _messages;
            // Live sorting re-sorts an item whose SortingDateTime changes after it was added, not
            // only on insertion.
            _messagesViewSource.IsLiveSortingRequested = true;
            _messagesViewSource.SortDescriptions.Add(new SortDescription(nameof(SearchMessage.SortingDateTime), ListSortDirection.Descending));
            _searchMoreCommand = new DelegateCommand<ScrollDirection?>(SearchMore);
            // HelpText embeds the item count, so every add or clear must raise its change.
            _messages.CollectionChanged += (o, e) => NotifyOfPropertyChange(nameof(HelpText));
        }

        public IContextThreadDispatcher Dispatcher => _dispatcher;

        public CollectionViewSource MessagesViewSource => _messagesViewSource;
        public DelegateCommand<string> SearchCommand => _searchCommand;

        public string SearchString
        {
            get
            {
                return _searchString;
            }

            set
            {
                _searchString = value;
                NotifyOfPropertyChange(nameof(SearchString));
                // The search command is enabled only for a non-empty string, so its state is
                // re-evaluated on every edit.
                _searchCommand.RaiseCanExecuteChanged();
            }
        }
        

        /// <summary>
        /// Old results and flags are cleared first, so an empty string just leaves the list empty;
        /// the new Guid makes results of any earlier search fail the id check in Notify, and both
        /// requests share that id and query.
        /// </summary>
        public void SearchWithString(string str)
        {
            ClearSearch();

            if (string.IsNullOrEmpty(str))
            {
                return;
            }

            _activeSearch = (Guid.NewGuid(), BuidSearchString(str));

            Search(MessageSearchKind.Remote);
            Search(MessageSearchKind.Local);
        }

        /// <summary>
        /// Asks for one batch of at most BATCH_SIZE hits for the active query, limited to this
        /// chat; only remote requests set IsLoadingRemote, which SearchMore checks before sending
        /// another remote request.
        /// </summary>
        private void Search(MessageSearchKind searchKind)
        {
            var definition = new DMessageSearchDefinition
            {
                Id = _activeSearch.Item1,
                Request = new DMessageSearchRequest
                {
                    SearchString = _activeSearch.Item2, 
                    MaxResults = BATCH_SIZE
                }
            };

            definition.Request.ChatIds.Add(_chat.Id);
            _repository.SearchMessages(definition, this, searchKind);
            if (searchKind == MessageSearchKind.Remote)
            {
                IsLoadingRemote = true;
            }
        }

        public ImageSource Icon => Icons.Instance.LoupeIcon;

        public string Title => Welletec.Pilot.Client.Properties.Resources.SearchPopupCommnad;

        public string CounterText => string.Empty;

        /// <summary>
        /// For each hit: if either source already delivered it, only a remote batch refreshes the
        /// existing item; otherwise a new item is built and added through the dispatcher. The id is
        /// then recorded for the batch's source, so a message seen locally and then remotely
        /// appears once but counts in both sets.
        /// </summary>
        void IResultListenerNonCollection<MessageSearchResult>.Notify(MessageSearchResult messages, LoadResultKind resultKind)
        {
            if (messages.SearchInfo.SearchId != _activeSearch.Item1)
            {
                return;
            }

            foreach (var message in messages.Messages)
            {
                if (_messagesIdsLocal.Contains(message.Id) || _messagesIdsRemote.Contains(message.Id))
                {
                    if (resultKind == LoadResultKind.Remote)
                    {
                        var vm = _messages.FirstOrDefault(x => x.Id == message.Id);
                        UpdateMessage(message, vm);
                    }
                }
                else
                {
                    _dispatcher.Invoke(() =>
                    {
                        var vm = CreateSearchMessage(message);
                        _messages.Add(vm);
                    });
                }
                
                switch (resultKind)
                {
                    case LoadResultKind.Local:
                        _messagesIdsLocal.Add(message.Id);
                        break;
                    case LoadResultKind.Remote:
                        _messagesIdsRemote.Add(message.Id);
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }

            CanSearchMore = UpdateCanSearch(messages, resultKind) ? ScrollDirection.Down : ScrollDirection.None;
            if (resultKind == LoadResultKind.Remote)
            {
                // Remote loading ends when the remote id count reaches a multiple of BATCH_SIZE or
                // that source has no more hits: 50 ids after the first batch gives 50 % 50 == 0,
                // and a result with 30 hits and TotalHits 30 ends it because _canSearchRemote is
                // false.
                if (_messagesIdsRemote.Count % BATCH_SIZE == 0 || !_canSearchRemote)
                {
                    IsLoadingRemote = false;
                }
            }
        }

        /// <summary>
        /// Stores whether the given source reports more hits than ids it has delivered, then
        /// returns whether either source does; with TotalHits 120 and 50 local ids, _canSearchLocal
        /// is true and paging stays possible even after remote runs out. Other result kinds throw.
        /// </summary>
        bool UpdateCanSearch(MessageSearchResult messages, LoadResultKind resultKind)
        {
            switch (resultKind)
            {
                case LoadResultKind.Local:
                    _canSearchLocal = messages.SearchInfo.TotalHits > _messagesIdsLocal.Count;
                    break;
                case LoadResultKind.Remote:
                    _canSearchRemote = messages.SearchInfo.TotalHits > _messagesIdsRemote.Count;
                    break;
                default:
                    throw new NotSupportedException();
            }

            return _canSearchLocal || _canSearchRemote;
        }

        /// <summary>
        /// A text message whose RelatedMessageId matches a shown result is attached to it as a
        /// related message, and an edit message with a matching id marks that result changed;
        /// messages with no related id, no matching result or another type are ignored.
        /// </summary>
        void IResultListener<INMessage>.Notify(IEnumerable<INMessage> messages, LoadResultKind resultKind)
        {
            foreach (var message in messages)
            {
                if (message.Type == MessageType.TextMessage)
                {
                    var vm = _messages.FirstOrDefault(x => message.RelatedMessageId != null && x.Id == message.RelatedMessageId.Value);
                    vm?.AddRelatedMesage(message);
                }
                else if (message.Type == MessageType.EditTextMessage)
                {
                    var vm = _messages.FirstOrDefault(x => message.RelatedMessageId != null && x.Id == message.RelatedMessageId.Value);
                    if (vm != null)
                    {
                        vm.IsChanged = true;
                    }
                }
            }
        }

        /// <summary>
        /// If the incoming message equals the stored one, only its status is refreshed; otherwise
        /// related messages the stored one lacks are added to the item.
        /// </summary>
        void UpdateMessage(INMessage message, SearchMessage vm)
        {
            if (vm.Message.Equals(message))
            {
                vm.UpdateStatus(message);
            }
            else
            {
                foreach (var relatedMessage in message.RelatedMessages)
                {
                    if (!vm.Message.RelatedMessages.Contains(relatedMessage))
                    {
                        vm.AddRelatedMesage(relatedMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Author data is looked up by creator id. SortingDateTime uses the server date when there
        /// is one; a message without one gets its local date plus one year, which places it near
        /// the top of the descending sort. Only the text of the display content is kept.
        /// </summary>
        private SearchMessage CreateSearchMessage(INMessage message)
        {
            var person = _repository.GetPerson(message.CreatorId);
            var searchMessage = new SearchMessage(message, _repository.CurrentPerson().Id, _getMembersFunc, _repository, _scrollTo)
            {
                Id = message.Id,
                DateTime = message.GetActualDateTime().ToLocalTime(),
                SortingDateTime = message.ServerDate?.ToLocalTime() ?? message.LocalDate.AddYears(1).ToLocalTime(),
                Author = person.DisplayName,
                AuthorId = person.Id,
                IsYourMessage = _repository.CurrentPerson().Id == person.Id,
            };

            var content = GetTextMessageDisplayContent(message);
            searchMessage.Text = content.Text;

            return searchMessage;
        }
        
        /// <summary>
        /// Uses the latest edit's data when any edit exists, ordering edits by server date with
        /// local date as fallback, and the original message data otherwise; deleted attachments are
        /// left out of the id list.
        /// </summary>
        private static ChatViewModel.MessageDisplayContent GetTextMessageDisplayContent(INMessage message)
        {
            var lastEdit = message.RelatedMessages.Where(x => x.Type == MessageType.EditTextMessage).OrderBy(x => x.ServerDate ?? x.LocalDate).LastOrDefault();
            DTextMessageData data = null;
            if (lastEdit != null)
            {
                data = lastEdit.GetMessageData<DTextMessageData>();
            }
            else
            {
                data = message.GetMessageData<DTextMessageData>();
            }
            return new ChatViewModel.MessageDisplayContent(data.Text, true, data.Attachments.Where(x => !x.IsDeleted).Select(x => x.ObjectId).ToList(), true);
        }

        /// <summary>
        /// Splits the trimmed input on single spaces and adds each escaped word as a Must clause on
        /// the message text field, so every word has to match; "pump test" yields two required
        /// clauses.
        /// </summary>
        private static string BuidSearchString(string searchText)
        {
            var words = searchText.Trim().Split(' ');
            var builder = QueryBuilderFactory.CreateEmptyQueryBuilder();

            foreach (var word in words)
            {
                builder.Must(MessageFiels.Text.Be(SearchExpressionBase.EscapeKeyword(word)));
            }
            
            return builder.ToString();
        }

        private static bool CanSearch(string searchString)
        {
            return !string.IsNullOrEmpty(searchString);
        }

        /// <summary>
        /// Blanking the active search makes results tagged with the previous id fail to match; the
        /// paging field is written directly, so no CanSearchMore change is raised here.
        /// </summary>
        private void ClearSearch()
        {
            _messages.Clear();
            _messagesIdsLocal.Clear();
            _messagesIdsRemote.Clear();
            IsLoadingRemote = false;
            _canSearchMore = ScrollDirection.None;
            _activeSearch = (Guid.Empty, string.Empty);
        }

        /// <summary>
        /// Only downward scrolling fetches more; a remote request is skipped while one is loading
        /// or when remote hits are used up, and a local request depends only on local hits
        /// remaining.
        /// </summary>
        private void SearchMore(ScrollDirection? scrollDirection)
        {
            if (scrollDirection != ScrollDirection.Down)
            {
                return;
            }

            if (!IsLoadingRemote && _canSearchRemote)
            {
                Search(MessageSearchKind.Remote);
            }
            if (_canSearchLocal)
            {
                Search(MessageSearchKind.Local);
            }
        }

        public ICommand SearchMoreCommand => _searchMoreCommand;

        public bool IsLoadingRemote
        {
            get
            {
                return _isLoadingRemote;
            }
            private set
            {
                _isLoadingRemote = value;
                NotifyOfPropertyChange(nameof(IsLoadingRemote));
                NotifyOfPropertyChange(nameof(HelpText));
            }
        }

        /// <summary>
        /// Item count and remote loading flag joined by a semicolon, for example "12;True".
        /// </summary>
        public string HelpText => $"{_messages.Count};{IsLoadingRemote}";

        public ScrollDirection CanSearchMore
        {
            get
            {
                return _canSearchMore;
            }
            set
            {
                _canSearchMore = value;
                NotifyOfPropertyChange(nameof(CanSearchMore));
            }
        }

        public bool IsCounterHighlighted => false;
    }
}
