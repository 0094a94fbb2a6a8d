/*
 * Copies the signature requests of the latest previous file snapshot onto the current object
 * during an automation run. RunAsync resolves the object's type from backend metadata and
 * continues only when that type's name is in the configured source types or that list is empty.
 * ProcessSignatureRequestForDocument then picks the XPS-like file of the last snapshot and splits
 * its requests into regular and additional ones. AddSignatureRequests turns each group into
 * position signers and hands them to a document signer built by the injected factory.
 */
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IAutomationEventContext = Welletec.Pilot.AutomationScripts.IAutomationEventContext;

namespace Welletec.Pilot.Client.Automation.Activities
{
    class CopySignatureRequestsFromPreviousVersion : AutomationActivity
    {
        /// <summary>
        /// When true, requests are copied only if at least one of them has no signs; a fully signed
        /// set is not copied.
        /// </summary>
        private bool ForbidAllSignedCopy => this.GetValue<bool>(AutomationParams.ForbidAllSignedCopy);

        public override async Task RunAsync(IModifierBase modifier, IModifierBackend backend, IAutomationEventContext context, IAutomationServiceProvider automationServiceProvider, TriggerType triggerType)
        {
            var source = context.Source;
            var documentSignerFactory = automationServiceProvider.GetService<IDocumentSignerFactory>();
            // Changes are keyed by the new object id, so a duplicate id makes ToDictionary throw,
            // and the lookup in ProcessSignatureRequestForDocument throws if the source has no
            // change.
            var changes = context.Changes.ToDictionary(k => k.New.Id, v => v);
            var type = backend.GetMetadata().Types.FirstOrDefault(t => t.Id == source.TypeId);
            if (type == null)
            {
                // An unknown type id cancels the whole automation rather than skipping this
                // activity.
                throw new AutomationCanceledException();
            }
            var sourceTypes = this.GetCollectionOf<string>(AutomationParams.SourceTypes);
            // An empty source type list matches every type.
            if (sourceTypes.Contains(type.Name) || sourceTypes.Count == 0)
            {
                await ProcessSignatureRequestForDocument(modifier, backend, source, changes, documentSignerFactory);
            }
        }

        private async Task ProcessSignatureRequestForDocument(IModifierBase modifier, IModifierBackend backend, INObject source, Dictionary<Guid, INChange> changes, IDocumentSignerFactory documentSignerFactory)
        {
            var change = new ChangeAnalyzer(changes[source.Id]);
            // If the current change already adds signature requests, nothing is copied, so those
            // new requests stay as they are.
            if (change.SignatureRequests != null && change.SignatureRequests.Added.Any())
            {
                return;
            }
            var previous = source.PreviousFileSnapshots.LastOrDefault();
            var initialDocument = previous?.Files.FirstOrDefault(x => x.Name.IsXpsAlike());
            if (initialDocument is null)
            {
                return;
            }
            // Requests with an empty ObjectId are dropped from both groups; IsAdditional decides
            // which group a request goes to.
            List<INSignatureRequest> signatureRequests = initialDocument.SignatureRequests.Where(s => !s.IsAdditional && s.ObjectId != default(Guid)).ToList();
            List<INSignatureRequest> virtualSignatures = initialDocument.SignatureRequests.Where(s => s.IsAdditional && s.ObjectId != default(Guid)).ToList();
            // Example: with ForbidAllSignedCopy on and three requests that all have signs, nothing
            // is copied; if one request has no signs, both groups are copied.
            if (!ForbidAllSignedCopy || signatureRequests.Union(virtualSignatures).Any(r => !r.Signs.Any()))
            {
                // Regular requests are added with createVersionOnMerging true and virtual ones
                // with false.
                await AddSignatureRequests(modifier, backend, source, documentSignerFactory, signatureRequests, false, true);
                await AddSignatureRequests(modifier, backend, source, documentSignerFactory, virtualSignatures, true, false);
            }
        }

        private static async Task AddSignatureRequests(IModifierBase modifier, IModifierBackend backend, INObject source, IDocumentSignerFactory documentSignerFactory, List<INSignatureRequest> signatureRequests, bool isVirtual, bool createVersionOnMerging = true)
        {
            // An empty group returns before any document signer is created.
            if (!signatureRequests.Any()) return;
            var sources = new Dictionary<INObject, IReadOnlyList<PositionSigner>>();
            var positionSigners = new List<PositionSigner>();
            foreach (var s in signatureRequests)
            {
                positionSigners.Add(new PositionSigner(s.PositionId, s.Role, s.ObjectId));
            }

            sources.Add(source, positionSigners);

            // The sources dictionary always holds just the one source here, so the count passed is
            // 1.
            var documentSigner = documentSignerFactory.CreateDocumentSigner(backend, !isVirtual, sources.Count);

            await documentSigner.AddSignatureRequestsAsync(modifier, sources, isVirtual, false, createVersionOnMerging);
        }
    }
}
