/*
 * Tracks who is typing in one chat and builds the "is typing" text for it. Typing notifications
 * record the current UTC time for each person id. A one-second timer drops entries older than ten
 * seconds and stops once none are left. A new chat message from a person removes that person at
 * once. AssignChatId must be called first, because it makes both repository subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Chats.Chat
{
    public class TypingMessageViewModel : PropertyChangedBase, IListener<TypingMessageInfo>, IDispatchingListener, IListener<INMessage>
    {
        private readonly IProjectionsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Person id mapped to the UTC time of that person's last typing notification.
        /// </summary>
        private readonly Dictionary<int, DateTime> _messages = new Dictionary<int, DateTime>();
        private Guid _chatId;
        private readonly DispatcherTimer _timer;

        public TypingMessageViewModel(IProjectionsRepository repository, IContextThreadDispatcher dispatcher)
        {
            _repository = repository;
            _dispatcher = dispatcher;
            _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _timer.Tick += OnTick;
        }

        public string Message
        {
            get
            {
                if (!_messages.Any()) return null;
                // Ids with no person in the repository are skipped, so the count below is of
                // resolved names, not of entries.
                var names = _messages.Select(x => _repository.GetPerson(x.Key)).Where(x => x != null).Select(x => x.DisplayName).ToList();
                // With one or two names they are listed, for example "A, B". With three resolved
                // people the several-people format gets the number 3.
                if (names.Count <= 2)
                    return string.Format(Resources.TypingMessageFormatString, string.Join(", ", names));

                return string.Format(Resources.TypingMessageSeveralPeople, names.Count);
            }
        }

        public string ShortMessage
        {
            get
            {
                if (!_messages.Any()) return null;
                // Uses the first resolved name. If no id resolves, name is null and is passed to
                // the format as it is.
                var name = _messages.Select(x => _repository.GetPerson(x.Key)).Where(x => x != null).Select(x => x.DisplayName).FirstOrDefault();
                return string.Format(Resources.TypingMessageFormatString, name);
            }
        }

        public IContextThreadDispatcher Dispatcher => _dispatcher;

        public void AssignChatId(Guid chatId)
        {
            _chatId = chatId;
            _repository.Subscribe(chatId, this);
            _repository.Subscribe(this);
        }

        public void Notify(IEnumerable<TypingMessageInfo> messages)
        {
            foreach (var message in messages)
            {
                // A repeated notification from the same person only refreshes the timestamp.
                _messages[message.PersonId] = DateTime.UtcNow;
            }

            InvalidateMessage();
            // Starts the expiry timer, which OnTick stops again once the map is empty.
            _timer.Start();
        }

        private void OnTick(object sender, EventArgs e)
        {
            // Expired ids are copied to a list first, because removing entries while enumerating
            // the dictionary would throw.
            var timeouted = _messages.Where(x => IsOutdated(x.Value)).Select(x => x.Key).ToList();

            foreach (var userId in timeouted)
            {
                _messages.Remove(userId);
                InvalidateMessage();
            }
            if (!_messages.Any())
            {
                _timer.Stop();
            }
        }

        private void InvalidateMessage()
        {
            NotifyOfPropertyChange(nameof(Message));
            NotifyOfPropertyChange(nameof(ShortMessage));
        }

        private bool IsOutdated(DateTime dateTime)
        {
            // An entry with a last notification 11 seconds ago is outdated; one from 10 seconds
            // ago is not.
            return DateTime.UtcNow - dateTime > Timeout;
        }

        public void Notify(IEnumerable<INMessage> e)
        {
            // Only messages in this chat count, and each creator is handled once even if they sent
            // several messages.
            foreach (var message in e.Where(x => x.ChatId == _chatId).Select(x => x.CreatorId).Distinct())
            {
                // Removing an id that is not present has no effect, but the change notification is
                // still raised.
                _messages.Remove(message);
                InvalidateMessage();
            }
        }
    }
}
