/*
 * Copies virtual signature requests from the source document's previous file version onto its
 * current one after the source changes. RunAsync resolves the source type and, when that type
 * passes the source-type filter, passes the source and the changes keyed by new object id to
 * ProcessSignatureRequestForDocumentAsync. That method picks the requests from the last previous
 * file snapshot. AddSignatureRequestsAsync turns them into position signers, filtered by each
 * request's task state, and a document signer writes them as virtual requests without creating a
 * version on merging.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.AutomationScripts.Activities
{
    /// <summary>
    /// An automation activity is to create signature requests after the source object bis modified with the attachment with signature requests.
    /// </summary>
    class CopySignatureRequestsFromPreviousVersion : AutomationActivity
    {
        /// <summary>
        /// Asynchronously executes the automation activity to to create signature requests.
        /// </summary>
        /// <param name="modifier">The modifier base used to apply changes on an instance of the IModifer interface.</param>
        /// <param name="backend">The modifier backend used for data operations.</param>
        /// <param name="context">The automation event context.</param>
        /// <param name="automationServiceProvider">Service provider for automation services.</param>
        /// <param name="triggerType">The type of trigger that initiated the automation.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public override async Task RunAsync(IModifierBase modifier, IModifierBackend backend, IAutomationEventContext context, IAutomationServiceProvider automationServiceProvider, TriggerType triggerType)
        {
            var source = context.Source;
            var documentSignerFactory = automationServiceProvider.GetService<IDocumentSignerFactory>();
            // Keyed by each change's new object id, so every change must carry a non-null New with
            // a distinct id or ToDictionary throws.
            var changes = context.Changes.ToDictionary(k => k.New.Id, v => v);

            var metadata = backend.GetMetadata();
            var types = TypesCache.GetTypeCache(metadata);
            var sourceType = types.ById(source.TypeId);

            // A source whose type id is not in the type cache cancels the automation instead of
            // being skipped.
            if (sourceType is null)
            {
                throw new AutomationCanceledException();
            }

            var sourceTypes = AutomationEntityHelpers.GetCollectionOf<string>(this, AutomationParams.SourceTypes);
            // An empty source-type list admits every type; otherwise the type's name must be
            // listed.
            if (sourceTypes.Contains(sourceType.Name) || sourceTypes.Count == 0)
            {
                await ProcessSignatureRequestForDocumentAsync(modifier, backend, source, changes, documentSignerFactory, types);
            }
        }

        private bool ForbidAllSignedCopy => this.GetValue<bool>(AutomationParams.ForbidAllSignedCopy);

        private bool IgnoreTaskState => this.GetValue<bool>(AutomationParams.CopyIgnoringTaskState);

        private async Task ProcessSignatureRequestForDocumentAsync(IModifierBase modifier, IModifierBackend backend, INObject source, Dictionary<Guid, INChange> changes, IDocumentSignerFactory documentSignerFactory, TypeCache types)
        {
            // The indexer throws when the source has no entry, so the source must be among this
            // event's changes.
            var change = changes[source.Id];
            var changeAnalyzer = new ChangeAnalyzer(change);
            // If this change already adds signature requests, nothing is copied, so copied
            // requests never stack on them.
            if (changeAnalyzer.SignatureRequests != null && changeAnalyzer.SignatureRequests.Added.Any()) { return; }
            // Only the most recent previous snapshot is used; with no snapshot or no displayed
            // file there is nothing to copy.
            var snapshot = source.PreviousFileSnapshots.LastOrDefault();
            var file = snapshot?.Files.GetDisplayedFile();
            if (file is null) return;

            // Only additional requests bound to a task object, meaning a non-default ObjectId, are
            // taken.
            var virtualSignatures = file.SignatureRequests
            .Where(s => s.IsAdditional && s.ObjectId != default).ToList();
            // With ForbidAllSignedCopy set, copying needs at least one request without signs:
            // three fully signed requests are skipped, but if one is unsigned all three are
            // copied.
            if (!ForbidAllSignedCopy || virtualSignatures.Any(r => !r.Signs.Any()))
            {
                await this.AddSignatureRequestsAsync(modifier, backend, source, documentSignerFactory, virtualSignatures, true, types, false);
            }
        }

        private async Task AddSignatureRequestsAsync(IModifierBase modifier, IModifierBackend backend, INObject source, IDocumentSignerFactory documentSignerFactory, List<INSignatureRequest> signatureRequests, bool isVirtual, TypeCache types, bool createVersionOnMerging = true)
        {
            if (!signatureRequests.Any()) { return; }
            var documents = new Dictionary<INObject, IReadOnlyList<PositionSigner>>();

            var signers = new List<PositionSigner>();
            foreach (var signatureRequest in signatureRequests)
            {
                // Unless IgnoreTaskState is set, requests whose task is missing, has an unknown
                // type or is about to be revoked are dropped.
                if (IgnoreTaskState || (await TaskInAProperStateAsync(signatureRequest.ObjectId, backend, types)))
                    signers.Add(new PositionSigner(signatureRequest.PositionId, signatureRequest.Role, signatureRequest.ObjectId, default));
            }

            // The source is added even when every request was dropped, so its signer list can be
            // empty.
            documents.Add(source, signers);
            // The second argument is true only for non-virtual requests, and the count is one
            // because a single document is passed.
            var documentSigner = documentSignerFactory.CreateDocumentSigner(backend,
                isVirtual ? false : true,
                documents.Count);

            await documentSigner.AddSignatureRequestsAsync(modifier, documents, isVirtual, false, createVersionOnMerging);
        }

        private static async Task<bool> TaskInAProperStateAsync(Guid relatedTaskId, IModifierBackend backend, TypeCache types)
        {
            var task = await backend.GetObjectAsync(relatedTaskId);
            if (task is null) return false;

            var type = types.ById(task.TypeId);
            if (type is null) return false;

            var stateId = task.GetNextTaskState();
            // Any next state other than the revoked system state counts as proper.
            if (stateId.Equals(SystemStates.TASK_REVOKED_STATE_ID)) return false;
            return true;
        }
    }
}
