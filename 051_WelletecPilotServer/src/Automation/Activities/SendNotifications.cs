/*
 * Prepares in-app notifications for objects touched by a changeset and delivers them after commit.
 * For each object, SendMessageAsync resolves subscriber paths to person ids, removes ignored ids
 * and stores the set with the object, service provider and formatter under the changeset identity.
 * PostCommitAsync takes that changeset's entries, formats the message once per entry and notifies
 * each person through the notifier service. CommitCanceledAsync discards the entries unsent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Notifications;
using Welletec.Pilot.ServerExtensions.SDK;
using log4net;

namespace Welletec.Pilot.Server.Automation.Activities
{
    public class SendNotifications : SendMessageBase, IPostCommitListener, ICommitCanceledListener
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SendNotifications));

        /// <summary>
        /// Everything needed to notify after commit: the object, its context-bound formatter, the
        /// service provider and the target person ids.
        /// </summary>
        private class PreparedNotificationData
        {
            public IAutomationServiceProvider AutomationServiceProvider { get; set; }
            public INObject Object { get; set; }
            public Func<string, IModifierBackend, Task<string>> Formatter { get; set; }
            public HashSet<int> ToPeople { get; set; }
        }

        public IEnumerable<string> Subscribers => this.GetCollectionOf<string>(AutomationParams.Subscribers);

        public IEnumerable<string> IgnoreList => this.GetCollectionOf<string>(AutomationParams.IgnoreList);
        public string Message => this.GetValue<string>(AutomationParams.Message);
        public string NotificationName => this.GetValue<string>(AutomationParams.NotificationName);

        private ConcurrentDictionary<Guid, List<PreparedNotificationData>> _preparedMessages =
            new ConcurrentDictionary<Guid, List<PreparedNotificationData>>();

        public SendNotifications()
            : base(Logger)
        {
        }

        protected override async Task SendMessageAsync(
            ResolverContext resolverContext,
            INObject obj,
            IAutomationServiceProvider automationServiceProvider,
            IModifierBackend backend,
            Func<string, IModifierBackend, Task<string>> formatter)
        {
            // Ignored ids are removed only after all subscribers are added, so an id in both lists
            // is never notified. For example, subscribers resolving to {1, 2, 3} and an ignore
            // list resolving to {2} give {1, 3}.
            var sendToPeople = new HashSet<int>();
            foreach (var subscriber in Subscribers)
            {
                sendToPeople.UnionWith(await PathResolver.ResolveAsync<int>(subscriber, resolverContext, backend));
            }
            foreach (var toIgnore in IgnoreList)
            {
                sendToPeople.ExceptWith(await PathResolver.ResolveAsync<int>(toIgnore, resolverContext, backend));
            }

            // Unlike SendEmail, every call appends an entry, even for an object already listed or
            // with an empty recipient set.
            _preparedMessages.AddOrUpdate(
                resolverContext.ChangesetIdentity,
                id => new List<PreparedNotificationData>
                {
                    new PreparedNotificationData()
                    {
                        Object = obj,
                        AutomationServiceProvider = automationServiceProvider,
                        Formatter = formatter,
                        ToPeople = sendToPeople
                    }
                },
                (existingKey, existingValue) =>
                {
                    existingValue.Add(new PreparedNotificationData()
                    {
                        Object = obj,
                        AutomationServiceProvider = automationServiceProvider,
                        Formatter = formatter,
                        ToPeople = sendToPeople
                    });
                    return existingValue;
                });
        }

        public async Task PostCommitAsync(IChangesetDataContext changesetDataContext, IModifierBackend backend)
        {
            // Removing the entry ensures a changeset's notifications are delivered at most once.
            if (!_preparedMessages.TryRemove(changesetDataContext.ChangesetData.Identity, out var preparedData))
                return;

            foreach (var preparedNotificationData in preparedData)
            {
                // Formatted once per entry, so every person for that object receives the same
                // text.
                var formattedMessage =
                    await preparedNotificationData.Formatter.Invoke(Message, backend);

                // The notifier is requested for this changeset's identity from the provider
                // captured when the entry was prepared.
                var notifier =
                    preparedNotificationData.AutomationServiceProvider.GetService<IAutomationNotifierExt>(
                        changesetDataContext.ChangesetData.Identity);

                foreach (var personId in preparedNotificationData.ToPeople)
                {
                    notifier.Notify(
                        personId,
                        preparedNotificationData.Object,
                        formattedMessage,
                        NotificationName);
                }
            }
        }

        public Task CommitCanceledAsync(Guid changesetIdentity)
        {
            // Nothing prepared for a cancelled changeset is delivered.
            _preparedMessages.TryRemove(changesetIdentity, out var _);
            return Task.CompletedTask;
        }

        public string ActivityName => Name;
    }
}
