/*
 * Runs a ProcessingTask over a set of objects. Each object is first validated through a callback
 * that reports its outcome via a completion token, and is then processed. The constructor is
 * private, so every task is created and started at once by one of the StartNew overloads. The
 * delegate overloads adapt ProjectItemsController delegates to the base callbacks, and the shorter
 * of them forwards with an empty completion handler.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.Dialogs.TaskDialog.ProcesingTask;
using Welletec.Pilot.Client.PilotStorage;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Controls.Tools
{
    internal class UnresolvedObjectValidationTask : ProcessingTask<IObject>
    {
        private UnresolvedObjectValidationTask(IEnumerable<IObject> itemsToProcess, 
            Action<IObject, IValidationCompleteToken> validationAction, 
            Action<IObject> processingAction) : base(itemsToProcess, validationAction, processingAction) {}

        public static void StartNew(IEnumerable<IObject> itemsToProcess, 
            Action<IObject, IValidationCompleteToken> validationAction, 
            Action<IObject> processingAction)
        {
            var task = new UnresolvedObjectValidationTask(itemsToProcess, validationAction, processingAction);
            task.Start();
        }

        public static void StartNew(IEnumerable<IObject> itemsToProcess, ProjectItemsController.ValidateObjectDelegate validationDelegate, ProjectItemsController.ProcessObjectDelegate processingDelegate)
        {
            // The empty delegate lets this overload share the fuller overload's path with a
            // completion handler that does nothing.
            StartNew(itemsToProcess, validationDelegate, processingDelegate, delegate { });
        }

        public static void StartNew(IEnumerable<IObject> itemsToProcess, ProjectItemsController.ValidateObjectDelegate validationDelegate, ProjectItemsController.ProcessObjectDelegate processingDelegate, Action<TaskCompleteEventArgs<IObject>> taskCompleteAction)
        {
            // The processing delegate is always called with true as its second argument, whichever
            // object is being processed.
            var task = new UnresolvedObjectValidationTask(itemsToProcess, (x, vt) => validationDelegate(x, vt), x => processingDelegate(x, true));
            // The completion handler is attached before Start, so it is in place before the task
            // begins.
            task.OnTaskComplete += (s, a) => taskCompleteAction(a);
            task.Start();
        }
    }
}
