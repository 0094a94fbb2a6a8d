/*
 * Builds signature requests for the documents of a workflow whose object triggered this automation
 * step, using the triggering object's changes keyed by their new id. If the workflow yields no
 * documents, the run is canceled. Otherwise a document signer sized to the document count adds the
 * requests.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.Client.Automation.Activities;
using Welletec.Pilot.DataModifier;
using IAutomationEventContext = Welletec.Pilot.AutomationScripts.IAutomationEventContext;

namespace Welletec.Pilot.Client.Automation
{
    public class CreateWorkflowSignatureRequests : AutomationActivity
    {
        private bool IsVirtual => this.GetValue<bool>(AutomationParams.IsVirtual) ;
        public override async Task RunAsync(IModifierBase modifier, IModifierBackend backend, IAutomationEventContext context, IAutomationServiceProvider automationServiceProvider, TriggerType triggerType)
        {
            var source = context.Source;

            var documentSignerFactory = automationServiceProvider.GetService<IDocumentSignerFactory>();

            var changesDict = context.Changes.ToDictionary(k => k.New.Id, v => v);
            var types = backend.GetTypes();
            var data = source.GetWorkflowData(backend, this, changesDict, types);
            if (!data.DocumentsData.Any())
            {
                throw new AutomationCanceledException();
            }
            // The signer's flag is the inverse of IsVirtual. The request-type dialog is turned off
            // and a new version is created when merging.
            var documentSigner = documentSignerFactory.CreateDocumentSigner(backend, !IsVirtual, data.DocumentsData.Count);
            await documentSigner.AddSignatureRequestsAsync(modifier, data.DocumentsData, IsVirtual, false, true);
        }
    }
}
