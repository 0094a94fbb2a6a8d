using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.AutomationScripts.Activities
{
    /// <summary>
    /// Represents an automation activity that adds virtual signature requests to objects.
    /// </summary>
    public class AddVirtualSignatureRequests : AutomationActivity
    {
        /// <summary>
        /// Asynchronously runs the automation activity to add virtual signature requests.
        /// </summary>
        /// <param name="modifier">The modifier base used to apply changes.</param>
        /// <param name="backend">The modifier backend used for data operations.</param>
        /// <param name="context">The automation event context.</param>
        /// <param name="automationServiceProvider">Service provider for automation services.</param>
        /// <param name="triggerType">The type of trigger that initiated the automation.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public override async Task RunAsync(IModifierBase modifier, IModifierBackend backend, IAutomationEventContext context, IAutomationServiceProvider automationServiceProvider, TriggerType triggerType)
        {
            // The source object is loaded separately because signers are read from its attributes,
            // not from the attachments.
            var sourceObject = await backend.GetObjectAsync(context.Source.Id);
            var attachments = (await context.GetObjectsToExecuteAsync(backend, this)).ToList();
            // Cancels rather than succeeding silently when there is nothing to sign or nobody to
            // sign it.
            if (!attachments.Any()) { throw new AutomationCanceledException(); }

            var signers = ActivityExtensions.GetSigners(this, sourceObject);
            if (!signers.Any()) { throw new AutomationCanceledException(); }

            var documentsToSign = new Dictionary<INObject, IReadOnlyList<PositionSigner>>();
            foreach (var attachment in attachments)
            {
                // All attachments share the same signer list instance.
                documentsToSign[attachment] = signers;
            }

            var factory = automationServiceProvider.GetService<IDocumentSignerFactory>();
            // Built with false and 0 as passed here, unlike the copy activity, which passes the
            // document count.
            var documentSigner = factory.CreateDocumentSigner(backend, false, 0);
            await documentSigner.AddSignatureRequestsAsync(modifier, documentsToSign, true, false, true);
        }
    }
}
