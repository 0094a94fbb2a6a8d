/*
 * Processing task over string items that adds nothing of its own. It passes the items, the
 * per-item validation action and the processing action straight to ProcessingTask<string>.
 */
using System.Collections.Generic;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Welletec.Pilot.VirtualFileSystem.Utils;

namespace Welletec.Pilot.Client.PilotStorage.Tools
{
    internal class AddSourceFilesTask : ProcessingTask<string>
    {
        public AddSourceFilesTask(IEnumerable<string> itemsToProcess,
            System.Action<string, IValidationCompleteToken> validationAction,
            System.Action<string> processingAction) : base(itemsToProcess, validationAction, processingAction)
        {
        }
    }
}
