/*
 * Runs a processing task over project items, adapting the controller's validate and process
 * delegates to the actions the base task takes and passing completion to an optional callback.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.Dialogs.TaskDialog.ProcesingTask;
using Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem;

namespace Welletec.Pilot.Client.ProjectFiles.Tools
{
    class UnresolvedProjectItemsValidationTask : ProcessingTask<ProjectItem>
    {
        /// <summary>
        /// Private, so instances come only from StartNew.
        /// </summary>
        UnresolvedProjectItemsValidationTask(IEnumerable<ProjectItem> itemsToProcess,
            Action<ProjectItem, IValidationCompleteToken> validationAction, Action<ProjectItem> processingAction)
            : base(itemsToProcess, validationAction, processingAction)
        {
        }

        public static void StartNew(IEnumerable<ProjectItem> itemsToProcess, 
            ProjectItemsController.ValidateFileDelegate validationDelegate,
            ProjectItemsController.ProcessFileDelegate processingDelegate)
        {
            // Supplies a no-op completion callback.
            StartNew(itemsToProcess, validationDelegate, processingDelegate, _ => { });
        }

        public static void StartNew(IEnumerable<ProjectItem> itemsToProcess,
           ProjectItemsController.ValidateFileDelegate validationDelegate,
            ProjectItemsController.ProcessFileDelegate processingDelegate, Action<TaskCompleteEventArgs<ProjectItem>> taskCompleteAction)
        {
            // Validation is forwarded unchanged, while processing always calls the process
            // delegate with true as its second argument.
            var processor = new UnresolvedProjectItemsValidationTask(itemsToProcess, (x, vt) => validationDelegate(x, vt),
               x => processingDelegate(x, true));

            // The handler is attached before Start, so it is in place whenever the task completes.
            processor.OnTaskComplete += (s, a) => taskCompleteAction(a);
            processor.Start();
        }
    }
}
