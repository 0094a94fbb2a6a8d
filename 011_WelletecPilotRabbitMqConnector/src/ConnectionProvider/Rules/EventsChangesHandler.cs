/*
 * Receives changesets for subscribed rules and hands each change to a change processor.
 * StartListen subscribes the rules from the rules manager, registers this object as the events
 * listener, then works through the missed changes the events API reports, either replaying them
 * through NotifyChange or only accepting them. A shared set of changeset identities means each
 * changeset is handled at most once across missed and live delivery.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.RabbitMqConnector.ConnectionProvider.Rules
{
    public class EventsChangesHandler : IEventsChangesHandler , Remote.IRemoteEventsListener
    {
        /// <summary>
        /// Identities of changesets already seen. Nothing is ever removed from it, and it doubles
        /// as the lock object.
        /// </summary>
        private readonly HashSet<Guid> _processedChangesets = new HashSet<Guid>();
        private readonly Remote.IRemoteEventsApi _events;
        private readonly IConnectionLogger _connectionLogger;
        private readonly IChangeProcessor _changeProcessor;
        /// <summary>
        /// When true, startup accepts every missed changeset without processing it instead of
        /// replaying it.
        /// </summary>
        private readonly bool _clearMissedQueueOnStart;

        private readonly IRulesManager _rulesManager;

        public EventsChangesHandler(Remote.IRemoteEventsApi events, IRulesManager rulesManager,
           IConnectionLogger connectionLogger, IChangeProcessor changeProcessor, bool clearMissedQueueOnStart)
        {
            _events = events;
            _connectionLogger = connectionLogger;
            _changeProcessor = changeProcessor;
            _clearMissedQueueOnStart = clearMissedQueueOnStart;
            _rulesManager = rulesManager;
        }

        public void StartListen()
        {
            var rules = _rulesManager.GetRules();
            _events.SubscribeChanges(rules);
            _events.SetEventsListener(this);
            // Missed changes run after the listener is registered, so a changeset delivered both
            // live and as missed is skipped the second time by the identity set.
            ProcessMissedChanges(_clearMissedQueueOnStart);
        }

        public void NotifyChange(Guid ruleId, DChangesetData data)
        {
            lock (_processedChangesets)
            {
                // Add returns false for an identity already present, so duplicates stop here. The
                // identity is recorded before the rule and source checks, so a changeset rejected
                // below still counts as seen.
                if (!_processedChangesets.Add(data.Identity))
                  return;
            }
            var rule = _rulesManager.GetRule(ruleId);
            if (rule == null)
              return;
           
            if (data.Source == ChangesetDataSource.Native)
              return;

            // Each change gets its own try block, so one failing change doesn't stop the rest of
            // the changeset.
            foreach (var change in data.Changes)
                ProcessMessageSafe(rule, change, data);
        }

        private void ProcessMessageSafe(DRule rule, DChange change, DChangesetData data)
        {
            try
            {
                _changeProcessor.Process(rule.ChangeType, change, rule.Id, data.Identity);
             
            }
            catch (Exception exception)
            {
                var errorMessage =
                    $"An error occurred while processing the data: {data.Identity}. Error: {exception.Message}";
                // Failures are logged at Info level and swallowed, and processing continues with
                // the next change.
                _connectionLogger.Info(errorMessage);
                
            }
        }

        private void ProcessMissedChanges(bool isClearedMissedQueue)
        {
            // Each item pairs a rule id (Item1) with that rule's missed changesets (Item2).
            foreach (var missedChange in _events.GetMissedChanges())
            {
                foreach (var missedChangesetData in missedChange.Item2)
                {
                    if (isClearedMissedQueue)
                        ClearMissedQueue(missedChange.Item1, missedChangesetData);
                    else
                        NotifyChange(missedChange.Item1, missedChangesetData);
                }
            }
        }

        private void ClearMissedQueue(Guid ruleId, INChangesetData data)
        {
            try
            {
                // Accepting acknowledges the changeset for the rule without running the change
                // processor.
                _events.AcceptChange(data.Identity, ruleId);
                
            }
            catch (Exception exception)
            {
                var errorMessage = $"An error occurred while clearing queue. Error: {exception.Message}";
                _connectionLogger.Info(errorMessage);
               
            }

        }
    }
}
