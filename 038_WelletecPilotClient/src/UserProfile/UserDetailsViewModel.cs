/*
 * Builds a read-only profile card for one person from the projections repository and keeps only
 * its online flag live. The constructor does all of the loading. It splits the person's positions
 * into a main title and a list of other positions, and looks up who is active on the main position
 * when this person is inactive. It then subscribes to online-state notifications, which Notify
 * filters for this person until Dispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Welletec.Pilot.Client.Chats.ChatInfo;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Data;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.UserProfile {
    public class UserDetailsViewModel : PropertyChangedBase, IListener<PersonOnlineStateInfo>, IDispatchingListener, IDisposable {
        private readonly int _personId;
        private readonly IContextWrapper _context;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly Action<int> _showPerson;
        private readonly Action _close;
        private bool _isOnline;
        private bool _isDisposed;

        public UserDetailsViewModel(
            int personId,
            IContextWrapper context,
            IContextThreadDispatcher dispatcher,
            Action<int> showPerson,
            Action close)
        {
            _personId = personId;
            _context = context;
            _dispatcher = dispatcher;

            _showPerson = showPerson;
            _close = close;

            var repo = context.GetRepository();
            var viceOfContents = new ObservableCollection<ViceOfViewModel>();
            var mainPositionId = -1;
            // Each position whose holder is this person sets the main title. If several positions
            // match, the last one in the list wins, and mainPositionId follows it.
            var p = repo.GetPerson(personId);
            foreach (var positionId in p.Positions)
            {
                var position = repo.GetOrganisationUnit(positionId);
                if (position.Person == personId)
                {
                    // main position title
                    MainPositionTitle = position.Title;
                    mainPositionId = position.Id;
                }
                else
                {
                    // vice of position title
                    var personOnPosition = position.Person != -1 ? repo.GetPerson(position.Person) : null;
                    viceOfContents.Add(new ViceOfViewModel(personOnPosition?.DisplayName, position.Title, () =>
                    {
                        if (personOnPosition == null) return;
                        ShowInfo(personOnPosition.Id);
                    }));
                }
            }
            ViceOf = viceOfContents;
            IsActive = !p.IsInactive;
            ActiveVicePersonId = -1;

            // Замещение
            if (!IsActive && mainPositionId != -1)
            {
                var cp = repo.GetPersonOnOrganisationUnit(mainPositionId, PersonOnPositionKind.Active);
                if (cp != null)
                {
                    ActiveVicePersonId = cp.Id;
                    ActiveViceName = cp.DisplayName;
                }
            }

            Status = p.Comment;
            Email = p.Email;
            Phone = p.Phone;
            TimeZone = p.TimeZone;
            // The lambda discards the Task returned by GoToPersonalChatAsync, so Execute returns
            // before navigation completes.
            GoToPersonalChatCommand = new DelegateCommand(() => GoToPersonalChatAsync(), CanGoToPersonalChat);
            ShowViceInfoCommand = new DelegateCommand(() => ShowInfo(ActiveVicePersonId), CanShowViceInfo);
            FullName = p.FullName;
            DisplayName = p.DisplayName;

            // The subscription must exist before CheckIsOnline is called, so that the resulting
            // PersonOnlineStateInfo reaches Notify.
            repo.Subscribe(this);
            repo.CheckIsOnline(personId);
        }
        
        public int PersonId => _personId;
        public string FullName { get; }
        public string DisplayName { get; }
        public string MainPositionTitle { get; }
        public IReadOnlyList<ViceOfViewModel> ViceOf { get; }
        public bool IsActive { get; }
        public bool IsOnline
        {
            get { return _isOnline; }
            // The setter raises PropertyChanged on every assignment, even when the value is
            // unchanged.
            set
            {
                _isOnline = value;
                NotifyOfPropertyChange(nameof(IsOnline));
            }
        }

        public string Status { get; }
        public string Email { get; }
        public string Phone { get; }
        public string TimeZone { get; }
        public string ActiveViceName { get; }
        public int ActiveVicePersonId { get; }
        
        public ICommand GoToPersonalChatCommand { get; }

        public ICommand ShowViceInfoCommand { get; }

        /// <summary>
        /// Obtains the personal chat with this person through PersonalChatCreator, opens it by id,
        /// and closes the profile only after the await completes.
        /// </summary>
        private async Task GoToPersonalChatAsync()
        {
            var chatInfoAction = new PersonalChatCreator(_context, _dispatcher, _personId);
            var chat = await chatInfoAction.CreateAsync();
            _context.GetNavigationProvider().ShowObject(chat.Chat.Id);
            _close();
        }

        /// <summary>
        /// Disables the chat command when the profile shows the current user. For example, when
        /// _personId equals CurrentPerson().Id, this returns false.
        /// </summary>
        private bool CanGoToPersonalChat()
        {
            var currentPerson = _context.GetRepository().CurrentPerson();
            return _personId != currentPerson.Id;
        }

        private void ShowInfo(int personId)
        {
            _showPerson(personId);
        }

        private bool CanShowViceInfo()
        {
            return ActiveVicePersonId != -1;
        }

        /// <summary>
        /// A batch can carry states for many people. Only entries for _personId change IsOnline,
        /// and if there are several, the last one wins.
        /// </summary>
        public void Notify(IEnumerable<PersonOnlineStateInfo> e)
        {
            // Notifications that arrive after disposal are ignored.
            if (_isDisposed) return;

            foreach (var personOnlineStateInfo in e)
            {
                if (personOnlineStateInfo.PersonId == _personId)
                {
                    IsOnline = personOnlineStateInfo.IsOnline;
                }
            }
        }

        public void Dispose()
        {
            // Repeated calls return early, so Unsubscribe runs at most once.
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            _context.GetRepository().Unsubscribe(this);
        }

        /// <summary>
        /// The dispatcher is the one passed in at construction, exposed for IDispatchingListener.
        /// </summary>
        public IContextThreadDispatcher Dispatcher => _dispatcher;
    }

    /// <summary>
    /// One row for a position that this person holds without being its recorded holder. It pairs
    /// the holder's display name and the position title with a command that opens the holder's
    /// profile.
    /// </summary>
    public class ViceOfViewModel : PropertyChangedBase
    {
        public string PersonShortName { get; }
        public string PersonPosition { get; }

        public DelegateCommand ShowInfoCommand { get; }

        public ViceOfViewModel(string personShortName, string personPosition, Action showInfo)
        {
            PersonShortName = personShortName;
            PersonPosition = personPosition;
            ShowInfoCommand = new DelegateCommand(showInfo);
        }
    }
}
