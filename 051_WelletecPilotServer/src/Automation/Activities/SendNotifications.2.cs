/*
 * Sends in-app notifications, after the triggering changeset commits, to people resolved from the
 * automation parameters. SendMessageAsync works out the person ids for an object. It then appends
 * an entry holding that object, its formatter and the service provider to a list kept under the
 * changeset identity. PostCommitAsync removes that list, formats the message text for each entry
 * and notifies each person through the notifier that the entry's service provider supplies;
 * CommitCanceledAsync discards the list unsent.
 */
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Notifications;
using Welletec.Pilot.ServerExtensions.SDK;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Automation.Activities
{
    public class SendNotifications : SendMessageBase, IPostCommitListener, ICommitCanceledListener
    {
        public IEnumerable<string> Subscribers => this.GetCollectionOf<string>(AutomationParams.Subscribers);
        public IEnumerable<string> IgnoreList => this.GetCollectionOf<string>(AutomationParams.IgnoreList);
        public string Message => this.GetValue<string>(AutomationParams.Message);
        public string NotificationName => this.GetValue<string>(AutomationParams.NotificationName);

        private static readonly ILog Logger = LogManager.GetLogger(typeof(SendNotifications));

        private class PreparedNotificationData
        {
            public IAutomationServiceProvider AutomationServiceProvider { get; set; }
            public INObject Object { get; set; }
            public Func<string, IModifierBackend, Task<string>> Formatter { get; set; }
            /// <summary>
            /// Person ids; the set keeps each person once per entry.
            /// </summary>
            public HashSet<int> ToPeople { get; set; }
        }

        /// <summary>
        /// Unlike SendEmail, entries are not deduplicated by object, so each run for an object in a
        /// changeset adds its own entry.
        /// </summary>
        private ConcurrentDictionary<Guid, List<PreparedNotificationData>> _preparedMessages = new ConcurrentDictionary<Guid, List<PreparedNotificationData>>();

        public SendNotifications()
            : base(Logger)
        {

        }

        protected override async Task SendMessageAsync(ResolverContext resolverContext, INObject obj, IAutomationServiceProvider automationServiceProvider, IModifierBackend backend ,Func<string, IModifierBackend, Task<string>> formatter)
        {
            var sendToPeople = new HashSet<int>();
            // Every subscriber path is resolved before any ignore entry, so an ignored id is
            // removed even when it came from a later subscriber; e.g. subscribers giving {1,2} and
            // {3} with ignore {2} leave {1,3}.
            foreach (var subscriber in Subscribers)
            {
                sendToPeople.UnionWith(await PathResolver.ResolveAsync<int>(subscriber, resolverContext, backend));
            }

            foreach (var item in IgnoreList)
            {
                sendToPeople.ExceptWith(await PathResolver.ResolveAsync<int>(item, resolverContext, backend));
            }

            // An empty person set is still stored; at commit its message is formatted but nobody
            // is notified.
            _preparedMessages.AddOrUpdate(resolverContext.ChangesetIdentity, id =>
            {
                return new List<PreparedNotificationData>()
                {
                    new PreparedNotificationData()
                    {
                        Object = obj,
                        AutomationServiceProvider = automationServiceProvider,
                        Formatter = formatter,
                        ToPeople = sendToPeople,
                    }
                };
            }, (existingKey, existingValue) =>
            {
                existingValue.Add(new PreparedNotificationData()
                {
                    Object = obj,
                    AutomationServiceProvider = automationServiceProvider,
                    Formatter = formatter,
                    ToPeople = sendToPeople,
                });
                return existingValue;
            });
        }

        public async Task PostCommitAsync(IChangesetDataContext changesetDataContext, IModifierBackend backend)
        {
            if (!_preparedMessages.TryRemove(changesetDataContext.ChangesetData.Identity, out var preparedNotifications))
                return;

            foreach (var preparedData in preparedNotifications)
            {
                // Formatted once per entry and shared by all of that entry's recipients.
                var message = await preparedData.Formatter(Message, backend);
                // The notifier is requested for each entry from the service provider captured at
                // preparation time, scoped by the changeset identity.
                var automationNotifier = preparedData.AutomationServiceProvider.GetService<IAutomationNotifierExt>(changesetDataContext.ChangesetData.Identity);
                foreach (var personId in preparedData.ToPeople)
                {
                    automationNotifier.Notify(personId, preparedData.Object, message, NotificationName);
                }
            }
        }

        public Task CommitCanceledAsync(Guid changesetIdentity)
        {
            // A cancelled changeset drops its prepared notifications.
            _preparedMessages.TryRemove(changesetIdentity, out _);
            return Task.CompletedTask;
        }

        public string ActivityName => Name;
    }
}
