/*
 * Adapts the generic asynchronous processing task to INObject documents and signature request
 * kinds, and exposes its completion as a Task<bool>.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Welletec.Pilot.Client.Dialogs.TaskDialog.ProcesingTask;
using IValidationCompleteToken = Welletec.Pilot.VirtualFileSystem.GroupOperations.IValidationCompleteToken;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.Client.Automation
{
    internal class SignatureRequestsTask : AsyncProcessingTask<INObject>
    {
        public delegate void ValidateDocumentDelegate(INObject document, IValidationCompleteToken validationCompleteToken);
        public delegate Task ProcessSignatureRequestDelegate(INObject document, SignatureRequestKind? requestKind);

        public SignatureRequestsTask(IEnumerable<INObject> itemsToProcess,
            Action<INObject, IValidationCompleteToken> validationAction, Func<INObject, object, Task> processingAction)
            : base(itemsToProcess, validationAction, processingAction) { }

        public static Task<bool> StartNew(IEnumerable<INObject> itemsToProcess, ValidateDocumentDelegate validationDelegate, ProcessSignatureRequestDelegate processingDelegate)
        {
            var tsc = new TaskCompletionSource<bool>();

            // The base task passes the chosen kind as an object, and the cast turns it back into a
            // nullable SignatureRequestKind.
            var task = new SignatureRequestsTask(itemsToProcess,
                (x, vt) => validationDelegate(x, vt),
                (x, p) => processingDelegate(x, (SignatureRequestKind?)p));

            // The result is true when the task completes without cancellation and false when it is
            // canceled. TrySetResult ignores any repeated completion.
            task.OnTaskComplete += (s, a) => tsc.TrySetResult(!a.IsCanceled);

            // The completion handler is attached before Start, so a completion raised during Start
            // still sets the result.
            task.Start();

            return tsc.Task;
        }
    }
}
