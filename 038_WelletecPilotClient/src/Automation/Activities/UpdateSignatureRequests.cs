/*
 * Adds signature requests to workflow documents when relations are added to the task that raised
 * the automation event. RunAsync indexes the event's changes by new object id and passes them,
 * with the backend types, to ProcessSignatureRequest, which finds the task's workflow and inspects
 * the task's relation changes. It stops early when there is no workflow, when the workflow itself
 * changed in the same event, or when no net relations were added. A newly created task sends all
 * workflow documents to the signer; otherwise only documents targeted by added relations are sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.AutomationScripts.Activities;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using IAutomationEventContext = Welletec.Pilot.AutomationScripts.IAutomationEventContext;

namespace Welletec.Pilot.Client.Automation.Activities
{
    public class UpdateSignatureRequests : WorkflowProcessingActivity
    {
        /// <summary>
        /// Read from the activity parameters; the signer factory gets its negation, while
        /// AddSignatureRequestsAsync gets it as is.
        /// </summary>
        private bool IsVirtual => this.GetValue<bool>(AutomationParams.IsVirtual);

        public override async Task RunAsync(IModifierBase modifier, IModifierBackend backend, IAutomationEventContext context,
            IAutomationServiceProvider automationServiceProvider, TriggerType triggerType)
        {
            var initTask = context.Source;
            var documentSignerFactory = automationServiceProvider.GetService<IDocumentSignerFactory>();

            // ToDictionary throws if two changes share the same new id.
            var changes = context.Changes.ToDictionary(k => k.New.Id, v => v);
            var types = backend.GetTypes();
            await ProcessSignatureRequest(modifier, initTask, backend, documentSignerFactory, changes, types);
        }

        private async Task ProcessSignatureRequest(IModifierBase modifier, INObject initTask, IModifierBackend backend,
            IDocumentSignerFactory documentSignerFactory, Dictionary<Guid, INChange> changes, IReadOnlyDictionary<int, INType> types)
        {
            var workflow = await GetWorkflowAsync(initTask, types, backend);
            if (workflow == null)
                return;

            // When the workflow is itself among this event's changes, the activity does nothing.
            if (changes.ContainsKey(workflow.Id))
                return;

            var analyzer = new ChangeAnalyzer(changes[initTask.Id]);
            if (analyzer.Relations == null)
                return;

            var added = analyzer.Relations.Added;
            // E.g. two removed and one added relation stop here; equal counts go on to the next
            // check.
            if (analyzer.Relations.Removed.Count > added.Count)
                return;

            if (!added.Any())
                return;

            var workflowData = WorkflowActivityHelper.GetWorkflowData(workflow, backend, this, changes, types);
            var attachmentsToUpdate = analyzer.IsCreated ? workflowData.DocumentsData : GenerateAttachmentsToUpdate(added, workflowData);

            if (!attachmentsToUpdate.Any())
                return;

            await documentSignerFactory.CreateDocumentSigner(backend, !IsVirtual, attachmentsToUpdate.Count)
                .AddSignatureRequestsAsync(modifier, attachmentsToUpdate, IsVirtual, false, true);
        }

        private Dictionary<INObject, IReadOnlyList<PositionSigner>> GenerateAttachmentsToUpdate(List<DRelation> added, WorkflowData workflowData)
        {
            var attachmentsToUpdate = new Dictionary<INObject, IReadOnlyList<PositionSigner>>();
            var addedAttachmentIds = added.Select(r => r.TargetId).ToList();
            var documentData = workflowData.DocumentsData;
            foreach (var attachment in documentData)
            {
                // Documents are matched to relation TargetId values; added relations that point at
                // no workflow document are ignored.
                if (addedAttachmentIds.Contains(attachment.Key.Id))
                    attachmentsToUpdate.Add(attachment.Key, attachment.Value);
            }

            return attachmentsToUpdate;
        }
    }
}
