/*
 * Distributes one change to the registered analyzers and stamps each non-null notification they
 * produce with the user id and timestamp fixed at construction. ProcessChangeAsync first asks each
 * analyzer for subscribers, skips analyzers that report none, then pairs every notification with
 * each subscriber. ProcessSimpleChange skips the subscriber lookup and yields notifications
 * lazily. Analyzers run in the order they were added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core.Notifications.Analyzers;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Notifications
{
    public class NotificationManager
    {
        private readonly int _userId;
        private readonly DateTime _dateTime;
        /// <summary>
        /// Adding the same analyzer twice makes it run twice per change; RemoveHandler removes only
        /// one occurrence.
        /// </summary>
        private readonly List<INotificationOnChangeAnalyzer> _analizers = new List<INotificationOnChangeAnalyzer>();

        public NotificationManager(int userId, DateTime dateTime)
        {
            _userId = userId;
            _dateTime = dateTime;
        }

        public void AddHandler(INotificationOnChangeAnalyzer analyzer)
        {
            _analizers.Add(analyzer);
        }

        public void RemoveHandler(INotificationOnChangeAnalyzer analyzer)
        {
            _analizers.Remove(analyzer);
        }

        public async Task<IReadOnlyList<(int userId, DNotification notification)>> ProcessChangeAsync(INChange change, long changesetId)
        {
            var result = new List<(int userId, DNotification notification)>();
            foreach (var analyzer in _analizers)
            {
                var subscribers = await analyzer.GetSubscribersAsync(change);
                if (!subscribers.Any())
                {
                    continue;
                }

                // Notifications are built only after subscribers are known, so analyzers with no
                // subscribers never create any.
                var messages = analyzer.CreateNotifications(change, changesetId);
                foreach (var message in messages)
                {
                    if (message != null)
                    {
                        // An initiator already set by the analyzer is kept, unlike
                        // ProcessSimpleChange, which always overwrites it.
                        if (!message.InitiatedByPersonId.HasValue) message.InitiatedByPersonId = _userId;
                        message.DateTime = _dateTime;
                        foreach (var s in subscribers)
                        {
                            // The same notification object goes into every tuple, so two messages
                            // and three subscribers give six tuples sharing two objects.
                            result.Add((s, message));
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Nothing runs until the result is enumerated, and every enumeration calls the analyzers
        /// again.
        /// </summary>
        public IEnumerable<DNotification> ProcessSimpleChange(INChange change, long changesetId)
        {
            foreach (var analyzer in _analizers)
            {
                var messages = analyzer.CreateNotifications(change, changesetId);
                foreach (var message in messages)
                {
                    if (message != null)
                    {
                        message.InitiatedByPersonId = _userId;
                        message.DateTime = _dateTime;
                        yield return message;
                    }
                }
            }
        }
    }
}
