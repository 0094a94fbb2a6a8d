/*
 * Runs a batch of attachments through an asynchronous processing task that first validates each
 * attachment and then adds signature requests to it. StartNew adapts the two typed delegates to
 * the Action and Func shapes the AsyncProcessingTask base expects, subscribes the completion
 * callback and starts the task at once. The caller learns only whether the run was cancelled.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Automation;
using Welletec.Pilot.Client.Dialogs.TaskDialog.ProcesingTask;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.AgreementTask
{
    internal class AddSignatureRequestsTask : AsyncProcessingTask<IAttachment>
    {
        public AddSignatureRequestsTask(IEnumerable<IAttachment> itemsToProcess,
            Action<IAttachment, IValidationCompleteToken> validationAction, Func<IAttachment, object, Task> processingAction)
            
            : base(itemsToProcess, validationAction, processingAction) { }

        public delegate Task AddSignatureRequestDelegate(IAttachment document, SignatureRequestKind? isCreatedNewRequests);
        public delegate void ValidateDocumentDelegate(IAttachment document, IValidationCompleteToken validationCompleteToken);

        public static void StartNew(IEnumerable<IAttachment> itemsToProcess, 
            ValidateDocumentDelegate validationDelegate, 
            AddSignatureRequestDelegate processingDelegate, 
            Action<bool> taskCompleteAction)
        {
            var task = new AddSignatureRequestsTask(itemsToProcess, 
                (x, vt) => validationDelegate(x, vt), 
                (x, ispod) => processingDelegate(x, (SignatureRequestKind?)ispod));

            // The handler is attached before Start, so a completion raised during or after Start
            // still reaches taskCompleteAction, which receives only the IsCanceled flag.
            task.OnTaskComplete += (s, a) => taskCompleteAction(a.IsCanceled);

            task.Start();
        }
    }
}
