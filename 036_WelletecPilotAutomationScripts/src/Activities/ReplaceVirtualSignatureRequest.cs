/*
 * Replaces the unsigned signature requests of the previous signer set with requests for the new
 * set when the source object's signers change. It needs a backend that exposes changes, so it can
 * compare the signers of the object's old and new states. It cancels if either set is empty, no
 * attachments are targeted, or the new set adds no signer beyond the old one. Attachments whose
 * displayed file already has requests covering every new signer are skipped. For the others, the
 * old signers' unsigned requests are removed first, and then requests for the new signers are
 * added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using PositionId = System.Int32;

namespace Welletec.Pilot.AutomationScripts.Activities
{
    public class ReplaceVirtualSignatureRequest : AutomationActivity
    {
        public override async Task RunAsync(IModifierBase modifier, IModifierBackend backend, IAutomationEventContext context, IAutomationServiceProvider automationServiceProvider, TriggerType triggerType)
        {
            if (!(backend is IChangesProvidingBackend changeProvidingBackend))
                throw new AutomationCanceledException();
            
            var change  = changeProvidingBackend.GetChange(context.Source.Id);
            // Without an old state there is no previous signer set to compare against.
            if (change == null || change.Old == null)
                throw new AutomationCanceledException();

            var signersOld = this.GetSigners(change.Old);
            if (!signersOld.Any())
            {
                throw new AutomationCanceledException();
            }
            
            var signersNew = this.GetSigners(change.New);
            if (!signersNew.Any())
            {
                throw new AutomationCanceledException();
            }
            
            // Получение множеств объектов документов для цепочек подписи
            var attachments = (await context.GetObjectsToExecuteAsync(backend, this)).ToList();
            if (!attachments.Any())
            {
                throw new AutomationCanceledException();
            }
            
            var comparer = new PositionSignerComparer();
            // True when at least one new signer is missing from the old set under
            // PositionSignerComparer; e.g. old {A, B} and new {A} gives false and cancels, even
            // though B was dropped.
            var matched = signersNew
                .Except(signersOld, comparer)
                .Any();
            
            if (!matched)
            {
                throw new AutomationCanceledException();
            }

            var documentsToProcessOld = new Dictionary<INObject, IReadOnlyList<PositionSigner>>();
            var documentsToProcessNew = new Dictionary<INObject, IReadOnlyList<PositionSigner>>();

            foreach (var attachment in attachments)
            {
                var documentSnapshot = attachment.ActualFileSnapshot;
                var file = documentSnapshot?.Files.GetDisplayedFile();

                // An attachment with no displayed file, or a file without requests, always goes on
                // to processing.
                if (file != null && file.SignatureRequests.Any())
                {
                    var currentRequests = file.SignatureRequests
                        .Select(x => new PositionSigner(x.PositionId, x.Role, x.ObjectId))
                        .ToList();

                    // E.g. new {A, C} with existing requests {A, C} leaves nothing, so the
                    // attachment is skipped. Existing {A} leaves {C}, and the attachment is
                    // processed with the full old and new lists.
                    var resultSigners = signersNew
                        .Except(currentRequests, new PositionSignerComparer()).ToList();
                    
                    if (!resultSigners.Any())
                        continue;
                }
                
                documentsToProcessOld[attachment] = signersOld;
                documentsToProcessNew[attachment] = signersNew;
            }
            
            var documentSigner = automationServiceProvider.GetService<IDocumentSignerFactory>()
                .CreateDocumentSigner(backend, false, default(PositionId));

            // Both dictionaries receive the same keys, so checking the old one decides for both;
            // removal must finish before the new requests are added.
            if (documentsToProcessOld.Any())
            {
                documentSigner.RemoveUnsignedSignatureRequests(modifier, documentsToProcessOld);
            }
            else
            {
                throw new AutomationCanceledException();
            }
            
            await documentSigner.AddSignatureRequestsAsync(modifier, documentsToProcessNew, true, false, true);
        }
    }
}
