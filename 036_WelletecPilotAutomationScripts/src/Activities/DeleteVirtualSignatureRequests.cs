/*
 * Removes signature requests that are not yet signed from each attachment the activity targets,
 * for the signers taken from the source object. It reloads the source from the backend and
 * collects the target objects from the event context. It cancels the automation when either the
 * target list or the signer list is empty. Otherwise every attachment maps to the same signer
 * list, which a document signer from the service provider uses to strip the pending requests.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using PositionId = System.Int32;

namespace Welletec.Pilot.AutomationScripts.Activities
{
    public class DeleteVirtualSignatureRequests : AutomationActivity
    {
        public override async Task RunAsync(IModifierBase modifier, IModifierBackend backend, IAutomationEventContext context, IAutomationServiceProvider automationServiceProvider, TriggerType triggerType)
        {
            var sourceObject = await backend.GetObjectAsync(context.Source.Id);
            
            var attachments = (await context.GetObjectsToExecuteAsync(backend, this)).ToList();
            if(!attachments.Any())
            {
                throw new AutomationCanceledException();
            }
            
            var signers = this.GetSigners(sourceObject);
            if (!signers.Any())
            {
                throw new AutomationCanceledException();
            }
            
            var documentsToSign = new Dictionary<INObject, IReadOnlyList<PositionSigner>>();
            
            foreach (var attachment in attachments)
            {
                // Every key points at the same signer list instance, so all attachments get
                // identical removal criteria.
                documentsToSign[attachment] = signers;
            }
            
            var factory = automationServiceProvider.GetService<IDocumentSignerFactory>();
            var documentSigner = factory.CreateDocumentSigner(backend, false, default(PositionId));
            documentSigner.RemoveUnsignedSignatureRequests(modifier, documentsToSign);
        }
    }
}
