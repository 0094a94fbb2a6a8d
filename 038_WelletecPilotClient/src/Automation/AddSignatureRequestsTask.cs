/*
 * Lets callers run AsyncProcessingTask over documents with typed delegates and await the outcome
 * as a bool. StartNew adapts the validation delegate and the signature-request delegate into the
 * base class's untyped callbacks and starts the run. It resolves its returned task when the run
 * completes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Dialogs.TaskDialog.ProcesingTask;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Automation
{
    internal class AddSignatureRequestsTask : AsyncProcessingTask<INObject>
    {
        public delegate Task AddSignatureRequestDelegate(INObject document, SignatureRequestKind requestKind);
        public delegate void ValidateDocumentDelegate(INObject document, IValidationCompleteToken validationCompleteToken);

        public AddSignatureRequestsTask(IEnumerable<INObject> itemsToProcess,
            Action<INObject, IValidationCompleteToken> validationAction,
            Func<INObject, object, Task> processingAction) : base(itemsToProcess, validationAction, processingAction) { }

        public static Task<bool> StartNew(IEnumerable<INObject> itemsToProcess, ValidateDocumentDelegate validationDelegate, AddSignatureRequestDelegate processingDelegate)
        {
            var tsc = new TaskCompletionSource<bool>();

            var task = new AddSignatureRequestsTask(itemsToProcess,
                (x, vt) => validationDelegate(x, vt),
                (x, p) => processingDelegate(x, (SignatureRequestKind)p));

            // The handler is attached before Start so a completion raised during Start is still
            // seen. TrySetResult ignores any completion after the first, and a canceled run yields
            // false.
            task.OnTaskComplete += (s, a) => tsc.TrySetResult(!a.IsCanceled);
            
            task.Start();

            // Nothing here faults or cancels this task; it only ever gets a true or false result.
            return tsc.Task;

        }
    }
}
