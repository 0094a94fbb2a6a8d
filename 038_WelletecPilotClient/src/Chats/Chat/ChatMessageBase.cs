/*
 * Turns a chat message and the messages related to it into display state: delivery status, an edit
 * flag, whether the current person has read it, grouped reactions and a paged list of readers.
 * Validate derives that state from the related messages and the chat members. It runs in the
 * constructor, after each AddRelatedMesage and after UpdateStatus, so a related message added
 * through these methods shows at once. The readers list is filled only when LoadReadersCommand
 * runs, and it is revealed in pages of 30 through LoadMoreReadersCommand. A CollectionViewSource
 * sorts the shown readers by read time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Tools;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls.Markdown;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using static MoreLinq.Extensions.BatchExtension;

namespace Welletec.Pilot.Client.Chats.Chat
{
    public abstract class ChatMessageBase : PropertyChangedBase
    {
        private readonly IProjectionsRepository _repository;
        private readonly int _personId;
        private readonly Func<IEnumerable<INChatMember>> _getMembersFunc;

        private ChatMessageStatus _status;
        private DateTime _dateTime;
        private string _author;
        private string _text;
        private Guid _id;
        private bool _isYourMessage;
        private bool _isReadByMe;
        private DateTime? _serverDateTime;
        private readonly DelegateCommand _loadReaderCommand;
        private readonly DelegateCommand _loadMoreReadersCommand;
        private bool _hasMarkdown;
        private int _nextPage;
        private bool _wasEdited;
        private int _authorId = -1;
        private DateTime _sortingDateTime;
        /// <summary>
        /// Wraps _readers and sorts it by the ReaderViewModel.ReadTime property, which the
        /// constructor names as a string.
        /// </summary>
        private readonly CollectionViewSource _readersViewSource = new CollectionViewSource();
        private readonly ObservableCollection<ReaderViewModel> _readers = new ObservableCollection<ReaderViewModel>();
        private readonly List<INMessage> _relatedMessages = new List<INMessage>();
        private bool _isMarkdown = true;
        /// <summary>
        /// Holds every reader found by LoadReaders, keyed by person id. _readers holds only the
        /// pages handed to the UI so far.
        /// </summary>
        private readonly Dictionary<int, ReaderViewModel> _readersList = new Dictionary<int, ReaderViewModel>();
        private IReadOnlyList<ReactionViewModel> _reactions = Array.Empty<ReactionViewModel>();

        public ChatMessageBase(INMessage message,
            int personId,
            Func<IEnumerable<INChatMember>> getMembersFunc,
            IProjectionsRepository repository)
        {
            _repository = repository;
            _personId = personId;
            _getMembersFunc = getMembersFunc;
         
            _relatedMessages.AddRange(message.RelatedMessages);
            _serverDateTime = message.ServerDate;
            Message = message;
            Type = message.Type;
            // Only text, file and task messages track reading. Any other type counts as read by
            // the current person from the start, as does a message that person created.
            if (message.Type != MessageType.TextMessage && message.Type != MessageType.File &&
                message.Type != MessageType.Tasks)
                IsReadByMe = true;
            if (message.CreatorId == personId) 
                IsReadByMe = true;
            
            _readersViewSource.Source = _readers;
            _readersViewSource.SortDescriptions.Add(new SortDescription("ReadTime", ListSortDirection.Ascending));


            _loadReaderCommand = new DelegateCommand(LoadReaders);
            _loadMoreReadersCommand = new DelegateCommand(LoadMoreReaders);

            // Runs last, so the repository and person id used by Validate and its reaction
            // tooltips are already set.
            Validate(_relatedMessages, getMembersFunc());
        }

        public List<INMessage> RelatedMessages => _relatedMessages;

        public CollectionViewSource Readers => _readersViewSource;

        public ChatMessageStatus Status
        {
            get => _status;
            set
            {
                // Unchanged values skip notification. CanReact is raised as well because it
                // depends on Status.
                if (value == _status)
                    return;
                _status = value;
                NotifyOfPropertyChange(nameof(Status));
                NotifyOfPropertyChange(nameof(CanReact));
            }
        }

        public DateTime DateTime
        {
            get => _dateTime;
            set
            {
                _dateTime = value;
                NotifyOfPropertyChange(nameof(DateTime));
            }
        }

        public bool IsYourMessage
        {
            get => _isYourMessage;
            set
            {
                _isYourMessage = value;
                NotifyOfPropertyChange(nameof(IsYourMessage));
            }
        }

        public DateTime SortingDateTime
        {
            get => _sortingDateTime;
            set
            {
                _sortingDateTime = value;
                NotifyOfPropertyChange(nameof(SortingDateTime));
            }
        }

        public string Author
        {
            get => _author;
            set
            {
                _author = value;
                NotifyOfPropertyChange(nameof(Author));
            }
        }

        public int AuthorId
        {
            get => _authorId;
            set
            {
                _authorId = value;
                NotifyOfPropertyChange(nameof(AuthorId));
            }
        }

        public bool HasMarkdown
        {
            get => _hasMarkdown;
            set
            {
                _hasMarkdown = value;
                NotifyOfPropertyChange(nameof(HasMarkdown));
            }
        }

        public bool IsMarkdown
        {
            get => _isMarkdown;
            set
            {
                _isMarkdown = value;
                NotifyOfPropertyChange(nameof(IsMarkdown));
            }
        }

        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                // HasMarkdown is recomputed on every set, before Text is announced.
                HasMarkdown = Welletec.Pilot.VisualElements.Controls.Markdown.Markdown.HasMarkdown(_text);
                NotifyOfPropertyChange(nameof(Text));
            }
        }

        public Guid Id
        {
            get => _id;
            set
            {
                _id = value;
                NotifyOfPropertyChange(nameof(Id));
            }
        }

        public bool IsReadByMe
        {
            get => _isReadByMe;
            set
            {
                _isReadByMe = value;
                NotifyOfPropertyChange(nameof(IsReadByMe));
            }
        }

        public bool WasEdited
        {
            get => _wasEdited;
            set
            {
                _wasEdited = value;
                NotifyOfPropertyChange(nameof(WasEdited));
            }
        }

        public IReadOnlyList<ReactionViewModel> Reactions
        {
            get => _reactions;
            private set
            {
                _reactions = value;
                NotifyOfPropertyChange(nameof(Reactions));
                NotifyOfPropertyChange(nameof(HasReactions));
            }
        }

        public bool HasReactions => _reactions.Count > 0;

        /// <summary>
        /// Reactions are allowed only on sent text and file messages. A message without a server
        /// date has the status NotSent.
        /// </summary>
        public bool CanReact => (Status != ChatMessageStatus.NotSent)
            && (Type == MessageType.TextMessage || Type == MessageType.File);

        public INMessage Message { get; }

        public MessageType Type { get; set; }

        public ICommand LoadReadersCommand => _loadReaderCommand;
       
        public ICommand LoadMoreReadersCommand => _loadMoreReadersCommand;

        /// <summary>
        /// True while readers remain beyond the current page. With 45 readers: page 0 tests 45 &gt;
        /// 0, page 1 tests 45 &gt; 30, and page 2 tests 45 &gt; 60, which is false.
        /// </summary>
        public bool CanLoadMoreReaders => _readersList.Count > (_nextPage * 30);

        public void AddRelatedMesage(INMessage relatedMessage)
        {
            _relatedMessages.Add(relatedMessage);
            // Status, the edit flag and reactions are recomputed from the whole related list, with
            // a fresh member list from the callback.
            Validate(_relatedMessages, _getMembersFunc());
        }

        public void UpdateStatus(INMessage message)
        {
            // Edit notifications move the times only while no server date is known. Other messages
            // update the times whenever they carry a server date. DateTime comes from
            // GetActualDateTime and SortingDateTime from the server date, both in local time.
            if ((message.Type != MessageType.EditTextMessage) || (_serverDateTime == null))
                if (message.ServerDate != null)
                {
                    _serverDateTime = message.ServerDate;
                    DateTime = message.GetActualDateTime().ToLocalTime();
                    SortingDateTime = _serverDateTime.Value.ToLocalTime();
                }
          
            // Revalidates even when no time changed, so the first server date turns NotSent into a
            // read status.
            Validate(_relatedMessages, _getMembersFunc());
        }

        private void Validate(
            IEnumerable<INMessage> relatedMessages,
            IEnumerable<INChatMember> members)
        {
            // Reuses the array when the caller passed one; otherwise it copies the sequence once.
            var relatedArray = relatedMessages as INMessage[] ?? relatedMessages.ToArray();
            WasEdited = relatedArray.Any(x => x.Type == MessageType.EditTextMessage);
            // Reactions count as reads here, so reacting to a message marks it as read by the
            // person who reacted.
            var relatedReaded = relatedArray.Where(x => x.Type == MessageType.MessageRead 
                                                       || x.Type == MessageType.MessageReaction).ToList(); 
            // Starts from all non-deleted members. Each read or reaction sender is removed, and
            // those left are the members who have not read the message.
            var membersSet = new HashSet<int>(members.Where(x => !x.IsDeleted).Select(x => x.PersonId));

            var isReadedByOthers = false;
            foreach (var senderId in relatedReaded.Select(x => x.CreatorId))
            {
                if (senderId == _personId)
                {
                    IsReadByMe = true;
                }
                else
                {
                    isReadedByOthers = true;
                }
                membersSet.Remove(senderId);
            }

            // The current person never blocks ReadAll, whether or not they have read the message.
            membersSet.Remove(_personId);

            // Example: members 1, 2 and 3, with current person 1. A read from 2 leaves {3} and
            // gives Read; reads from 2 and 3 empty the set and give ReadAll. With no other members
            // the set is empty from the start, so the message is ReadAll without any reads.
            var isReadedByAll = !membersSet.Any();

            var status = ChatMessageStatus.Unread;

            if (isReadedByOthers)
            {
                status = ChatMessageStatus.Read;
            }

            if (isReadedByAll)
            {
                status = ChatMessageStatus.ReadAll;
            }
            // A missing server date overrides both read states, since the message has not reached
            // the server.
            if (_serverDateTime == null)
            {
                status = ChatMessageStatus.NotSent;
            }
            Status = status;
            UpdateReactions(relatedArray);
        }

        private void UpdateReactions(INMessage[] related)
        {
            var reactions = MessageReactions.GetReactions(related);
            // Skips the assignment when there were no reactions and there still are none, which
            // avoids needless change notifications.
            if (reactions.Count == 0 && _reactions.Count == 0)
                return;
            // Each reaction gets its count, a flag for whether the current person is among its
            // people, a tooltip of their display names joined with ", ", and its own command that
            // calls the virtual ToggleReaction.
            Reactions = reactions
                .Select(r => new ReactionViewModel(
                    r.Emoji,
                    r.PersonIds.Count,
                    r.PersonIds.Contains(_personId),
                    string.Join(", ", r.PersonIds.Select(id => _repository.GetPerson(id).DisplayName)),
                    new DelegateCommand(() => ToggleReaction(r.Emoji))))
                .ToList();
        }

        /// <summary>
        /// Reads the current person's reactions from the stored related messages. Unlike Validate,
        /// it needs no member list.
        /// </summary>
        public IReadOnlyList<string> GetMyReactions() => MessageReactions.GetPersonReactions(_relatedMessages, _personId);

        /// <summary>
        /// Does nothing here; derived classes decide how a reaction toggle is carried out.
        /// </summary>
        protected virtual void ToggleReaction(string emoji) { }

        private void LoadReaders()
        {
            // Rebuilds from scratch on each load, so repeated loads do not duplicate readers.
            _readersList.Clear();
            _readers.Clear();
            // Only explicit read receipts list a reader here; reactions alone do not, unlike in
            // Validate.
            var readMessages = _relatedMessages.Where(x => x.Type == MessageType.MessageRead).ToList();
            
            var personMembers = _getMembersFunc();
            foreach (var member in personMembers)
            {
                if (member.PersonId == _personId)
                    continue;
                // The first read receipt from a member supplies the read time. Members without
                // one, and the current person, are skipped.
                var message = readMessages.FirstOrDefault(x => x.CreatorId == member.PersonId);
                if (message == null)
                    continue;
                var person = _repository.GetPerson(member.PersonId);
               
                var reader = new ReaderViewModel(member.PersonId, person.DisplayName,
                    PersonDisplayNameFormatter.GetPositionTitle(person, _repository), message.ServerDate);
                // Keyed by person id. A member list that names the same person twice makes Add
                // throw.
                _readersList.Add(person.Id, reader);
                
            }
            // _nextPage is reset here, so LoadToUi(0) checks CanLoadMoreReaders against the
            // first page.
            _nextPage = 0;
            LoadToUi(0);
        }

        /// <summary>
        /// Advances one page and appends its readers. Shown pages stay until the next LoadReaders
        /// clears them.
        /// </summary>
        private void LoadMoreReaders()
        {
            _nextPage++;
            LoadToUi(_nextPage);
        }

        private void LoadToUi(int index)
        {
            if (!CanLoadMoreReaders)
                return;
            // Batches of 30 follow the dictionary's enumeration order, so pages are chosen in that
            // order while the view sorts the shown readers by read time.
            foreach (var reader in _readersList.Batch(30).ToArray()[index])
            {
                _readers.Add(reader.Value);
            }
        }

        public override string ToString()
        {
            // Returns the message text, which is null until Text is set.
            return Text;
        }
    }
}
