/*
 * Applies the same validate-then-process walk to ProjectItem instances. File-specific delegates
 * are adapted into the actions that ProcessingTask expects. The constructor is private, so
 * StartNew creates and starts each task.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;

namespace Welletec.Pilot.VirtualFileSystem.GroupOperations
{
    internal class UnresolvedProjectItemsValidationTask : ProcessingTask<ProjectItem>
    {
        UnresolvedProjectItemsValidationTask(IEnumerable<ProjectItem> itemsToProcess, Action<ProjectItem, IValidationCompleteToken> validationAction, Action<ProjectItem> processingAction)
            : base(itemsToProcess, validationAction, processingAction)
        {}

        public static void StartNew(IEnumerable<ProjectItem> itemsToProcess, ValidateFileDelegate validationDelegate, ProcessFileDelegate processingDelegate)
        {
            // Passes a no-op completion callback.
            StartNew(itemsToProcess, validationDelegate, processingDelegate, p => { });
        }

        public static void StartNew(IEnumerable<ProjectItem> itemsToProcess, ValidateFileDelegate validationDelegate, ProcessFileDelegate processingDelegate, Action<TaskCompleteEventArgs<ProjectItem>> taskCompleteAction)
        {
            // The processing delegate is always called with true as its second argument.
            var task = new UnresolvedProjectItemsValidationTask(itemsToProcess, (x, vt) => validationDelegate(x, vt), x => processingDelegate(x, true));
            // Subscribing before Start matters because synchronous validation can finish the whole
            // run inside Start.
            task.OnTaskComplete += (s, a) => taskCompleteAction(a);
            task.Start();
        }
    }
}
