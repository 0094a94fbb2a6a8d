/*
 * Turns changeset notifications into change-processing jobs. StartListen subscribes the rules from
 * RulesManager, registers this object as the remote listener, then either replays or acknowledges
 * the changes the events API reports as missed. NotifyChange drops changesets already seen for a
 * rule, with an unknown rule or with a local source. It finds the file changes in what is left and
 * hands those tied to a coordination model to IChangeProcess, acknowledging the changeset for each
 * one handled.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.DataClasses;
using log4net;

namespace Welletec.Pilot.BimServer.Process.ChangeProcessor
{
    internal class EventsChangesProcessor : IEventsChangesProcessor, IRemoteEventsListener
    {
        private readonly IEventsApi _events;
        private readonly IRemoteEventsApi _remoteEvents;
        private readonly ILog _logger;
        private readonly bool _clearMissedQueueOnStart;
        private readonly IFileProcessingService _fileProcessingService;
        private readonly RulesManager _rulesManager;
        private readonly FileChangeFinder _fileChangeFinder;
        private readonly ICoordinationModelService _coordinationModelService;
        private readonly IChangeProcess _changeProcess;
        /// <summary>
        /// Pairs of rule id and changeset identity already seen, shared by the live and replay
        /// paths and never cleared. They keep one changeset from running twice for the same rule,
        /// for example when it arrives live and again as a missed change.
        /// </summary>
        private readonly HashSet<Tuple<Guid, Guid>> _processedChangeSets = new HashSet<Tuple<Guid, Guid>>();

        public EventsChangesProcessor(IDataSource dataSource, IEventsApi events, IRemoteEventsApi remoteEvents, ILog logger, 
            ICoordinationModelService coordinationModelService, IChangeProcess changeProcess, bool clearMissedQueueOnStart, IFileProcessingService fileProcessingService)
        {
            _events = events;
            _remoteEvents = remoteEvents;
            _logger = logger;
            _clearMissedQueueOnStart = clearMissedQueueOnStart;
            _fileProcessingService = fileProcessingService;
            _rulesManager = new RulesManager();
            _fileChangeFinder = new FileChangeFinder(dataSource);
            _coordinationModelService = coordinationModelService;
            _changeProcess = changeProcess;
        }

        public void StartListen()
        {
            var rules = _rulesManager.GetRules();
            _events.SubscribeChanges(rules);
            _remoteEvents.SetEventsListener(this);
            // This runs after the listener is set, so a change may arrive both ways; the seen-set
            // in NotifyChange lets only the first one through.
            ProcessMissedChanges(_clearMissedQueueOnStart);
        }

        public void NotifyChange(Guid ruleId, DChangesetData data)
        {
            try
            {
                // The pair is recorded before the rule and source checks, so a skipped changeset
                // is not tried again later for that rule.
                if (!_processedChangeSets.Add(Tuple.Create(ruleId, data.Identity)))
                    return;

                var rule = _rulesManager.GetRule(ruleId);
                if (rule == null) return;

                // Changesets from a local source are skipped.
                if (data.Source == ChangesetDataSource.Local) return;

                var fileChanges = _fileChangeFinder.Find(data);
                foreach (var fileChange in fileChanges)
                {
                    // File changes that don't touch files related to this rule are ignored.
                    if (!_fileProcessingService.IsRuleRelatedFilesChanged(fileChange, rule)) continue;

                    var fileChangeId = fileChange.New.Id;
                    // Only file changes whose new file has a coordination model go on to
                    // processing.
                    var modelUsage = _coordinationModelService.GetCoordinationModel(fileChangeId);
                    if (modelUsage == null) continue;
                    try
                    {
                        // Each job gets a fresh Guid, and the rule's change type is mapped to a
                        // process type.
                        if(_fileProcessingService.CanProcessChange(fileChange))
                        _changeProcess.Process(Guid.NewGuid(),
                            rule.ChangeType.ToProcessType(), fileChange);
                    }
                    catch (Exception exc)
                    {
                        _logger.Error(exc.Message);
                    }
                    finally
                    {
                        // This runs whether processing succeeded, threw, or was refused by
                        // CanProcessChange. So each handled file change acknowledges the
                        // changeset, and the same pair may be acknowledged several times.
                        _events.AcceptChange(data.Identity, ruleId);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure outside the per-file try is logged by its message only and ends work
                // on this changeset.
                _logger.Error(e.Message);
            }
        }

        private void ProcessMissedChanges(bool isClearedMissedQueue)
        {
            try
            {
                var missedChanges = _events.GetMissedChanges();
                foreach (var changeSetData in missedChanges)
                {
                    foreach (var data in changeSetData.Item2)
                    {
                        // When the flag is set, missed changes are acknowledged without being
                        // processed.
                        if (isClearedMissedQueue)
                        {
                            ClearMissedQueue(changeSetData.Item1, data);
                        }
                        else
                        {
                            NotifyChange(changeSetData.Item1, data);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The whole exception is logged, and a failure here stops the remaining missed
                // changes.
                _logger.Error(e);
            }
        }

        private void ClearMissedQueue(Guid ruleId, INChangesetData data)
        {
            _events.AcceptChange(data.Identity, ruleId);
        }
    }
}
