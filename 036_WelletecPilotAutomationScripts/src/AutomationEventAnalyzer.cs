/*
 * Turns one automation event into groups of triggers to run, using only the keys of the
 * definitions dictionary to decide which trigger kinds to look for. A document-opened event gives
 * at most one group holding a single trigger. A changeset event is walked change by change. For
 * each change, one ChangeAnalyzer is built and shared by the Process methods, and each method runs
 * only when its trigger name has definitions. The triggers found for that change are packed into
 * one execution group with a context built from the new object, the whole changeset, the current
 * person, the UTC time and the identity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Automation;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.AutomationScripts
{
    /// <summary>
    /// Holds no fields, so each call builds its own lists, contexts and analyzers and nothing
    /// carries over between calls.
    /// </summary>
    public class AutomationEventAnalyzer : IAutomationEventAnalyzer
    {
        /// <summary>
        /// An empty definitions dictionary returns an empty list before the backend is queried.
        /// Args of neither recognised event type also give an empty list, but only after the person
        /// and metadata lookups.
        /// </summary>
        public IReadOnlyList<AutomationTriggerExecutionGroup> Analyze(AutomationEventArgs args, IModifierBackend backend, IReadOnlyDictionary<string, IReadOnlyList<AutomationDefinition>> definitions, Guid identity)
        {
            var result = new List<AutomationTriggerExecutionGroup>();

            if (!definitions.Any())
                return result;

            // Both lookups run once per call and are reused for every change. Metadata goes to
            // ProcessStates, while ProcessOrgUnits asks the backend for metadata again.
            var currentUser = backend.CurrentPerson();
            var metadata = backend.GetMetadata();

            // The two type checks are separate ifs rather than an if/else chain, so each is tested
            // independently.
            if (args is DocumentOpenedAutomationEventArgs openedEvent)
            {
                if (definitions.ContainsKey(TriggerNames.OnDocumentOpened))
                {
                    // The opened-document context carries no changeset, and the trigger is given
                    // false where the changeset triggers below pass changeAnalyzer.IsCreated.
                    var context = new AutomationEventContext(openedEvent.Document, currentUser, DateTime.UtcNow, identity);

                    var trigger = new AutomationTriggerBase(TriggerNames.OnDocumentOpened, context, false);
                    result.Add(trigger.GetExecutionGroup(context));
                }
            }

            if (args is ChangesetAutomationEventArgs changeEvent)
            {
                var changes = changeEvent.Changes;

                foreach (var change in changes)
                {
                    var triggers = new List<AutomationTriggerBase>();
                    // Each change gets its own context and timestamp; change.New is the subject,
                    // and the full changes collection is passed alongside it.
                    var context = new AutomationEventContext(change.New, changes, currentUser, DateTime.UtcNow, identity);

                    // Built once per change and read by every Process method below. A null diff
                    // category on it (Files, Attributes, Relations and so on) is treated by those
                    // methods as no change.
                    var changeAnalyzer = new ChangeAnalyzer(change);

                    if (definitions.ContainsKey(TriggerNames.OnItemCreated))
                    {
                        // A change with no old object counts as a creation.
                        if (change.Old == null)
                            triggers.Add(new ItemCreatedAutomationTrigger(context));
                    }

                    if (definitions.ContainsKey(TriggerNames.OnObjectStateChanged))
                    {
                        var trigger = ProcessObjectState(change, context, changeAnalyzer);
                        if (trigger != null)
                            triggers.Add(trigger);
                    }

                    if (definitions.ContainsKey(TriggerNames.OnRelationsChanged))
                    {
                        var relationEvents = ProcessRelations(context, changeAnalyzer);
                        triggers.AddRange(relationEvents);
                    }

                    if (definitions.ContainsKey(TriggerNames.OnDocumentSignatureRequestCreated))
                    {
                        var relationEvents = ProcessSignatureCreated(context, changeAnalyzer);
                        triggers.AddRange(relationEvents);
                    }

                    if (definitions.ContainsKey(TriggerNames.OnDocumentSignatureRequestChanged))
                    {
                        var relationEvents = ProcessSignatureChanged(context, changeAnalyzer);
                        triggers.AddRange(relationEvents);
                    }

                    if (definitions.ContainsKey(TriggerNames.OnVersionChanged))
                    {
                        var trigger = ProcessFileVersion(context, changeAnalyzer);
                        if (trigger != null)
                            triggers.Add(trigger);
                    }

                    if (definitions.ContainsKey(TriggerNames.OnAttributeChanged))
                    {
                        var attributeEvents = ProcessAttributes(context, changeAnalyzer);
                        triggers.AddRange(attributeEvents);
                    }

                    if (definitions.ContainsKey(TriggerNames.OnStateAttributeChanged))
                    {
                        // Receives the metadata fetched once at the top of Analyze.
                        var stateEvents = ProcessStates(change, context, metadata, changeAnalyzer);
                        triggers.AddRange(stateEvents);
                    }

                    if (definitions.ContainsKey(TriggerNames.OnOrgUnitAttributeChanged))
                    {
                        var orgUnitEvents = ProcessOrgUnits(change, backend, context, changeAnalyzer);
                        triggers.AddRange(orgUnitEvents);
                    }

                    if (definitions.ContainsKey(TriggerNames.OnDocumentSigned))
                    {
                        var stateEvents = ProcessSigned(context, changeAnalyzer);
                        triggers.AddRange(stateEvents);
                    }

                    if (definitions.ContainsKey(TriggerNames.OnAccessRecordChanged))
                    {
                        var stateEvents = ProcessAccess(change, backend, context, changeAnalyzer);
                        triggers.AddRange(stateEvents);
                    }
                    // Checked last, so its trigger is placed last in the group; trigger order
                    // within a group follows the order of these checks.
                    if (definitions.ContainsKey(TriggerNames.OnMovedToRecycleBin))
                    {
                        var trigger = ProcessMovedToRecycleBin(change, context, changeAnalyzer);
                        if (trigger != null)
                            triggers.Add(trigger);
                    }

                    // A change that yields no triggers adds no group, so the result can hold fewer
                    // groups than there are changes.
                    if (triggers.Any())
                        result.Add(triggers.GetExecutionGroup(context));
                }
            }

            return result;
        }

        /// <summary>
        /// For a new object (no Old), reports a move from a null state to the new state, with the
        /// created flag forced to true. Otherwise, it returns null when Old and New share a state
        /// and passes changeAnalyzer.IsCreated for a real transition.
        /// </summary>
        private AutomationTriggerBase ProcessObjectState(INChange change, AutomationEventContext context, ChangeAnalyzer changeAnalyzer)
        {
            if (change.Old == null)
                return new ObjectStateChangedAutomationTrigger(context, null, change.New.StateInfo.State, true);

            if (change.Old.StateInfo.State == change.New.StateInfo.State)
                return null;

            return new ObjectStateChangedAutomationTrigger(context, change.Old.StateInfo.State, change.New.StateInfo.State, changeAnalyzer.IsCreated);
        }
        /// <summary>
        /// Fires only on the step into the recycle bin. An object whose Old state was already
        /// InRecycleBin gives null, and a change with no Old never fires, even if the new object is
        /// in the bin.
        /// </summary>
        private AutomationTriggerBase ProcessMovedToRecycleBin(INChange change, AutomationEventContext context, ChangeAnalyzer changeAnalyzer)
        {
            if (change.Old == null)
                return null;

            if (change.Old.StateInfo.State != ObjectState.InRecycleBin && change.New.StateInfo.State == ObjectState.InRecycleBin)
                return new MovedToRecycleBinTrigger(context, changeAnalyzer.IsCreated);

            return null;
        }

        /// <summary>
        /// Gives at most one trigger per change, however many access records were added or removed;
        /// the analyzer's other record categories are not examined.
        /// </summary>
        private IEnumerable<AutomationTriggerBase> ProcessAccess(INChange change, IModifierBackend backend, AutomationEventContext context, ChangeAnalyzer changeAnalyzer)
        {
            var result = new List<AutomationTriggerBase>();

            var accessRecords = changeAnalyzer.AccessRecords;
            if (accessRecords == null)
                return result;

            if (accessRecords.Added.Any() || accessRecords.Removed.Any())
            {
                var trigger = new AccessRecordChangedAutomationTrigger(context, changeAnalyzer.IsCreated);
                result.Add(trigger);
            }

            return result;
        }
        /// <summary>
        /// Each added file that has signature requests is matched by Id against Files.Removed. A
        /// trigger is added only when the match had fewer requests, for example 1 before and 2
        /// after. A file without a Removed match gives nothing here, and each qualifying file adds
        /// its own trigger.
        /// </summary>
        private IEnumerable<AutomationTriggerBase> ProcessSignatureCreated(AutomationEventContext context, ChangeAnalyzer changeAnalyzer)
        {
            var result = new List<AutomationTriggerBase>();

            if (changeAnalyzer.Files == null)
                return result;


            foreach (var file in changeAnalyzer.Files.Added)
            {
                if (!file.SignatureRequests.Any())
                    continue;

                var prevFile = changeAnalyzer.Files.Removed.FirstOrDefault(x => x.Id == file.Id);
                if (prevFile != null && prevFile.SignatureRequests.Count < file.SignatureRequests.Count)
                {
                    result.Add(new AutomationTriggerBase(TriggerNames.OnDocumentSignatureRequestCreated, context, false));
                    continue;
                }
            }

            return result;
        }
        /// <summary>
        /// Fires for an added file with signature requests when no Removed entry shares its Id or
        /// when the request count differs. For example, 2 becoming 1 fires, while 2 and 2 does not,
        /// because only counts are compared. A count rise such as 1 to 2 also fires
        /// ProcessSignatureCreated when both names are defined.
        /// </summary>
        private IEnumerable<AutomationTriggerBase> ProcessSignatureChanged(AutomationEventContext context, ChangeAnalyzer changeAnalyzer)
        {
            var result = new List<AutomationTriggerBase>();

            if (changeAnalyzer.Files == null)
                return result;

            foreach (var file in changeAnalyzer.Files.Added)
            {
                if (!file.SignatureRequests.Any())
                    continue;

                var prevFile = changeAnalyzer.Files.Removed.FirstOrDefault(x => x.Id == file.Id);
                if (prevFile == null || file.SignatureRequests.Count != prevFile.SignatureRequests.Count)
                {
                    result.Add(new AutomationTriggerBase(TriggerNames.OnDocumentSignatureRequestChanged, context, false));
                    continue;
                }
            }

            return result;
        }
        /// <summary>
        /// Returns at most one OnDocumentSigned trigger. The search stops at the first added
        /// request, and then the first changed request, that RequestSigned accepts; removed
        /// requests are not examined.
        /// </summary>
        private IEnumerable<AutomationTriggerBase> ProcessSigned(IAutomationEventContext context, ChangeAnalyzer changeAnalyzer)
        {
            var result = new List<AutomationTriggerBase>();

            if (changeAnalyzer.SignatureRequests == null)
                return result;

            foreach (var nSignatureRequest in changeAnalyzer.SignatureRequests.Added)
            {
                if (RequestSigned(nSignatureRequest))
                {
                    result.Add(new AutomationTriggerBase(TriggerNames.OnDocumentSigned, context, changeAnalyzer.IsCreated));
                    return result;
                }
            }

            foreach (var nSignatureRequest in changeAnalyzer.SignatureRequests.Changed)
            {
                if (RequestSigned(nSignatureRequest))
                {
                    result.Add(new AutomationTriggerBase(TriggerNames.OnDocumentSigned, context, changeAnalyzer.IsCreated));
                    return result;
                }
            }
            return result;
        }
        /// <summary>
        /// A request with no signs, or one that still has IsAdvancementRequired set, is not counted
        /// as signed.
        /// </summary>
        private bool RequestSigned(INSignatureRequest nSignatureRequest)
        {
            if (!nSignatureRequest.Signs.Any())
                return false;

            return !nSignatureRequest.IsAdvancementRequired;
        }
        private IEnumerable<AutomationTriggerBase> ProcessRelations(IAutomationEventContext context, ChangeAnalyzer changeAnalyzer)
        {
            // Keying by RelationType gives one trigger per type. For example, three changed
            // relations spread over two types give two triggers, and each later relation of a type
            // overwrites the earlier entry.
            var tempRelations = new Dictionary<RelationType, AutomationTriggerBase>();

            var relations = changeAnalyzer.Relations;
            if (relations == null)
                return tempRelations.Values;

            // Added and removed relations are handled alike; the trigger carries the relation type
            // but not which side the relation came from.
            var changedRelations = relations.Added.Union(relations.Removed);

            foreach (var relation in changedRelations)
            {
                var trigger = new RelationsChangedAutomationTrigger(TriggerNames.OnRelationsChanged, context, relation.Type, changeAnalyzer.IsCreated);
                tempRelations[relation.Type] = trigger;
            }

            return tempRelations.Values;
        }
        /// <summary>
        /// Needs both an added file snapshot and a Files diff. It reports on the first added file
        /// that is neither a system file nor a digital-signature file, and returns null when no
        /// such file exists.
        /// </summary>
        private AutomationTriggerBase ProcessFileVersion(IAutomationEventContext context, ChangeAnalyzer changeAnalyzer)
        {
            if (changeAnalyzer.FileSnapshots == null)
                return null;

            if (!changeAnalyzer.FileSnapshots.Added.Any())
                return null;

            if (changeAnalyzer.Files == null)
                return null;

            var newFile = changeAnalyzer.Files.Added.FirstOrDefault(f =>
                !FileExtensionHelper.IsSystemFile(f.Name) && !FileExtensionHelper.IsAnyDigitalSignatureFile(f, changeAnalyzer.Files.Added));

            if (newFile == null)
                return null;

            // Content counts as changed unless a previous file passing the same filter has an
            // equal Md5. When there is no such previous file, as on a first upload, the flag stays
            // true.
            var isContentChanged = true;         
            var prevFile = changeAnalyzer.Files.Removed.FirstOrDefault(f =>
                !FileExtensionHelper.IsSystemFile(f.Name) && !FileExtensionHelper.IsAnyDigitalSignatureFile(f, changeAnalyzer.Files.Added));

            if (prevFile != null && newFile.Md5.Equals(prevFile.Md5))
                isContentChanged = false;

            // GetExtension keeps the leading dot, so "report.pdf" gives ".pdf".
            var extension = System.IO.Path.GetExtension(newFile.Name);
            return new VersionChangedAutomationTrigger(TriggerNames.OnVersionChanged, context, changeAnalyzer.IsCreated, isContentChanged, extension, changeAnalyzer.IsVersionActualized);
        }
        /// <summary>
        /// Adds one OnAttributeChanged trigger for each entry in the union of added, changed and
        /// removed attributes. Union drops only entries that compare equal, so distinct entries
        /// that share a name each produce a trigger.
        /// </summary>
        private IEnumerable<AutomationTriggerBase> ProcessAttributes(IAutomationEventContext context, ChangeAnalyzer changeAnalyzer)
        {
            var result = new List<AutomationTriggerBase>();

            var attributes = changeAnalyzer.Attributes;
            if (attributes == null)
                return result;

            var attributeResults = attributes.Added.Union(attributes.Changed).Union(attributes.Removed).ToArray();

            if (!attributeResults.Any())
                return result;

            foreach (var attributeResult in attributeResults)
            {
                var trigger = new AttributeChangedAutomationTrigger(TriggerNames.OnAttributeChanged, context, attributeResult.AttributeName, changeAnalyzer.IsCreated);
                result.Add(trigger);
            }

            return result;
        }
        /// <summary>
        /// Looks up the type of the changed object. For each diff entry that names an OrgUnit
        /// attribute of that type, it resolves the first unit id of the old and new values to a
        /// unit kind and reports the pair.
        /// </summary>
        private IEnumerable<AutomationTriggerBase> ProcessOrgUnits(INChange change, IModifierBackend backend, IAutomationEventContext context, ChangeAnalyzer changeAnalyzer)
        {
            var result = new List<AutomationTriggerBase>();

            var attributes = changeAnalyzer.Attributes;
            if (attributes == null)
                return result;

            var attributeResults = attributes.Added.Union(attributes.Changed).Union(attributes.Removed).ToArray();

            if (!attributeResults.Any())
                return result;

            var metadata = backend.GetMetadata();
            var typeCache = TypesCache.GetTypeCache(metadata);

            //Taking type
            var t = typeCache.ById(change.New.TypeId);

            // An unknown TypeId gives no triggers for any attribute.
            if (t == null)
                return result;

            // Fetched once and used as an id-to-unit lookup for every attribute in the loop.
            var units = backend.GetOrganisationUnits();

            foreach (var attributeResult in attributeResults)
            {
                //taking attribute
                var attribute = t.Attributes.FirstOrDefault(x => x.Name == attributeResult.AttributeName && x.Type == MAttrType.OrgUnit);
                if (attribute == null)
                    continue;

                OrgUnitKind? oldValue = null;
                if (attributeResult.OldValue != null)
                {
                    var ids = attributeResult.OldValue.ArrayIntValue;
                    // An empty id list, or an id that is not among the backend's units, returns at
                    // once with the triggers gathered so far. Later attributes are then skipped as
                    // well, not just this one.
                    if (ids == null || !ids.Any())
                        return result;

                    // Only the first id counts: ids [7, 9] report the kind of unit 7.
                    var unitId = ids.First();
                    if (!units.TryGetValue(unitId, out var unit) || unit == null)
                        return result;

                    oldValue = unit.Kind;
                }


                OrgUnitKind? newValue = null;
                if (attributeResult.NewValue != null)
                {
                    var ids = attributeResult.NewValue.ArrayIntValue;
                    if (ids == null || !ids.Any())
                        return result;

                    var unitId = ids.First();
                    if (!units.TryGetValue(unitId, out var unit) || unit == null)
                        return result;

                    newValue = unit.Kind;
                }

                // A value that was removed (no NewValue) gives no trigger, while a missing
                // OldValue, as when the attribute is first set, passes null as the old kind.
                if (newValue != null)
                {
                    var trigger = new OrgUnitChangedAutomationTrigger(TriggerNames.OnOrgUnitAttributeChanged, context, attributeResult.AttributeName, oldValue, newValue.Value, changeAnalyzer.IsCreated);
                    result.Add(trigger);
                }
            }

            return result;
        }
        /// <summary>
        /// Uses the same type and attribute lookup as ProcessOrgUnits, but for UserState
        /// attributes. It maps Guid values to metadata user states and reports their names.
        /// </summary>
        private IEnumerable<AutomationTriggerBase> ProcessStates(INChange change, IAutomationEventContext context, INMetadata metadata, ChangeAnalyzer changeAnalyzer)
        {
            var result = new List<AutomationTriggerBase>();

            var attributes = changeAnalyzer.Attributes;
            if (attributes == null)
                return result;

            var attributeResults = attributes.Added.Union(attributes.Changed).Union(attributes.Removed).ToArray();

            if (!attributeResults.Any())
                return result;


            var typeCache = TypesCache.GetTypeCache(metadata);


            //Taking type
            var t = typeCache.ById(change.New.TypeId);

            if (t == null)
                return result;

            foreach (var attributeResult in attributeResults)
            {
                //taking attribute
                var attribute = t.Attributes.FirstOrDefault(x => x.Name == attributeResult.AttributeName && x.Type == MAttrType.UserState);
                if (attribute == null)
                    continue;

                // A missing or non-Guid old value maps to the system NONE state, and First throws
                // if metadata has no such state. A Guid that matches no user state gives null,
                // which is passed on as a null old name.
                var oldState = attributeResult.OldValue?.GuidValue.HasValue == true ?
                    metadata.UserStates.FirstOrDefault(x => x.Id == (Guid)attributeResult.OldValue) :
                    metadata.UserStates.First(x => x.Id == SystemStates.NONE_STATE_ID);

                // A missing new state value, as for a removed state attribute, is treated as the
                // system NONE state.
                var newState = attributeResult.NewValue?.GuidValue.HasValue == true ?
                    metadata.UserStates.FirstOrDefault(x => x.Id == (Guid)attributeResult.NewValue) :
                    metadata.UserStates.FirstOrDefault(x => x.Id == SystemStates.NONE_STATE_ID);
                // Unlike the old state, a new state that cannot be resolved skips only this
                // attribute; for example, a new Guid absent from metadata.UserStates gives no
                // trigger for it.
                if (newState == null)
                    continue;

                var trigger = new StateChangedAutomationTrigger(TriggerNames.OnStateAttributeChanged, context, attributeResult.AttributeName, oldState?.Name, newState.Name, changeAnalyzer.IsCreated);
                result.Add(trigger);
            }

            return result;
        }
    }
}
