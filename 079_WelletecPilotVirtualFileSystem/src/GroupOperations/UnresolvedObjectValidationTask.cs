/*
 * Starts ProcessingTask runs over IObject items. The constructor is private, so each task is
 * created and started by a StartNew overload in a single call. The overloads taking
 * ValidateObjectDelegate and ProcessObjectDelegate wrap them as actions and can attach a
 * completion callback. The plain-action overload starts a task with no completion subscriber.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.VirtualFileSystem.GroupOperations
{
    internal class UnresolvedObjectValidationTask : ProcessingTask<IObject>
    {
        UnresolvedObjectValidationTask(IEnumerable<IObject> itemsToProcess, Action<IObject, IValidationCompleteToken> validationAction, Action<IObject> processingAction)
            : base(itemsToProcess, validationAction, processingAction)
        {
        }

        public static void StartNew(IEnumerable<IObject> itemsToProcess, Action<IObject, IValidationCompleteToken> validationAction, Action<IObject> processingAction)
        {
            var task = new UnresolvedObjectValidationTask(itemsToProcess, validationAction, processingAction);
            task.Start();
        }

        public static void StartNew(IEnumerable<IObject> itemsToProcess, ValidateObjectDelegate validationDelegate, ProcessObjectDelegate processingDelegate)
        {
            // A no-op callback makes this overload start the task without reacting to completion.
            StartNew(itemsToProcess, validationDelegate, processingDelegate, a => { });
        }

        public static void StartNew(IEnumerable<IObject> itemsToProcess, ValidateObjectDelegate validationDelegate, ProcessObjectDelegate processingDelegate, Action<TaskCompleteEventArgs<IObject>> taskCompleteAction)
        {
            // The processing delegate is always called with true as its second argument.
            var task = new UnresolvedObjectValidationTask(itemsToProcess, (x, vt) => validationDelegate(x, vt), x => processingDelegate(x, true));
            // The handler is attached before Start because a run whose validation answers
            // synchronously completes inside Start.
            task.OnTaskComplete += (s, a) => taskCompleteAction(a);
            task.Start();
        }
    }
}
