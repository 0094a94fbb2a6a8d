/*
 * Collects signature request data from a workflow object. GetWorkflowData walks each workflow
 * child whose type is a stage, then each stage child whose type name is listed in
 * TypesForSignatureRequestData. Each matching task is recorded for relation updates. Its
 * attachments, filtered by relation type and target type names, are mapped to signers read from
 * the task's org unit attributes. WorkflowData carries both results back to the caller.
 */
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Client.Automation.Activities
{
    internal static class WorkflowActivityHelper
    {
        public static WorkflowData GetWorkflowData(this INObject workflow, IModifierBackend backend, AutomationActivity sourceActivity,
            Dictionary<Guid, INChange> changes, IReadOnlyDictionary<int, INType> types)
        {
            var result = new WorkflowData();
            // A null workflow yields an empty WorkflowData rather than an exception.
            if (workflow is null)
                return result;
            foreach (var stageRelation in workflow.Children)
            {
                // The types dictionary indexer throws KeyNotFoundException if a child's type id is
                // missing from it.
                if (types[stageRelation.TypeId].IsWorkflowStageType())
                {
                    var stage = ObjectGetter.GetObject(stageRelation.ObjectId, changes, backend.GetObject);
                    foreach (var taskRelation in stage.Children)
                    {
                        var type = types[taskRelation.TypeId];
                        if (sourceActivity.GetCollectionOf<string>(AutomationParams.TypesForSignatureRequestData).Contains(type.Name))
                        {
                            var task = ObjectGetter.GetObject(taskRelation.ObjectId, changes, backend.GetObject);
                            result.TasksToUpdateRelations.Add(task);
                            var attachments = GetAttachments(task, sourceActivity, backend, types);
                            var signers = GetSigners(task, sourceActivity);
                            // A task without signers is still listed in TasksToUpdateRelations but
                            // adds no document entries.
                            if (signers.Any())
                            {
                                foreach (var attachment in attachments)
                                {
                                    // The first task that touches an attachment stores a new list
                                    // copied from its signers. Later tasks append to that list,
                                    // and the cast works because every value stored here is such a
                                    // List. For example, signers [p1] and then [p2, p3] for the
                                    // same document give [p1, p2, p3].
                                    if (!result.DocumentsData.TryGetValue(attachment, out var existingSigners))
                                    {
                                        existingSigners = new List<PositionSigner>(signers);
                                        result.DocumentsData[attachment] = existingSigners;
                                    }
                                    else
                                    {
                                        foreach (var signer in signers)
                                        {
                                            ((List<PositionSigner>)existingSigners).Add(signer);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        private static IEnumerable<INObject> GetAttachments(INObject task, AutomationActivity sourceActivity,
            IModifierBackend backend, IReadOnlyDictionary<int, INType> types)
        {
            var result = new List<INObject>();

            // With no RelationType configured, every relation of the task is considered.
            var filteredRelations = task.Relations;
            if (sourceActivity.RelationType.HasValue)
                filteredRelations = task.Relations.Where(x => x.Type == sourceActivity.RelationType).ToList();

            var targetTypes = sourceActivity.GetCollectionOf<string>(AutomationParams.TargetTypes);

            foreach (var relation in filteredRelations)
            {
                var attachment = backend.GetObject(relation.TargetId);
                var type = types[attachment.TypeId];

                // Only attachments whose type name is in TargetTypes are kept; each relation
                // target is fetched from the backend before this check.
                if (targetTypes.Contains(type.Name))
                {
                    result.Add(attachment);
                }
            }

            return result;
        }

        /// <summary>
        /// For each configured org unit attribute that is present and non-null, one signer is made
        /// per int in its array. Each signer gets the task's signing role, or an empty string if
        /// that attribute is absent. For example, one attribute holding [5, 7] gives two signers
        /// for positions 5 and 7.
        /// </summary>
        public static IList<PositionSigner> GetSigners(INObject task, IAutomationActivity sourceActivity)
        {
            var orgUnitAttributeNames = sourceActivity.GetCollectionOf<string>(AutomationParams.OrgUnitAttributeNames);
            var signingRoleAttributeName = sourceActivity.GetValue<string>(AutomationParams.SigningRoleAttributeName);
            var result = new List<PositionSigner>();
            foreach (var orgUnitAttributeName in orgUnitAttributeNames)
            {
                if (task.Attributes.TryGetValue(orgUnitAttributeName, out var attr) && attr != null)
                {
                    var positions = attr.ArrayIntValue;
                    foreach (var position in positions)
                    {
                        var role = (string)DictionaryExtensions.GetValueOrDefault(task.Attributes, signingRoleAttributeName, string.Empty);
                        result.Add(new PositionSigner(position, role, task.Id));
                    }
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Both collections are created empty here and have getters only, so callers fill them but
    /// cannot replace them.
    /// </summary>
    public class WorkflowData
    {
        public WorkflowData()
        {
            TasksToUpdateRelations = new List<INObject>();
            DocumentsData = new Dictionary<INObject, IReadOnlyList<PositionSigner>>();
        }
        public List<INObject> TasksToUpdateRelations { get; }
        public Dictionary<INObject, IReadOnlyList<PositionSigner>> DocumentsData { get; }
    }
}
