/*
 * Walks a list of items one at a time. It hands each item to a validation callback together with a
 * shared token, then waits for the token's completion event. The event's action decides the next
 * step. Accept runs the processing action and moves on, SkipItem records the item and moves on,
 * RetryValidation validates the same item again, and AbortTask cancels the run. A result marked
 * DoItForAll becomes the default action, and the remaining items then bypass validation. Each step
 * calls ProcessItem from inside the previous step. When validation answers synchronously, the
 * whole run therefore unfolds on one call stack. At the end, subscribers get either the skipped
 * items or a cancellation notice. Validation may also answer later, since the task only advances
 * when the token raises its event.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.VirtualFileSystem.GroupOperations
{
    internal abstract class ProcessingTask<T> where T : class
    {
        readonly List<T> _itemsToProcess;
        readonly Action<T, IValidationCompleteToken> _validationAction;
        readonly Action<T> _processingAction;
        readonly IValidationCompleteTokenSource _validationCompleteToken;
        readonly List<T> _skippedItems;
        protected event EventHandler<TaskCompleteEventArgs<T>> OnTaskComplete;

        /// <summary>
        /// Null until a DoItForAll result arrives, after which every remaining item gets this
        /// action.
        /// </summary>
        TaskValidationAction? _defaultValidationAction;

        protected ProcessingTask(IEnumerable<T> itemsToProcess, Action<T, IValidationCompleteToken> validationAction, Action<T> processingAction)
        {
            _itemsToProcess = itemsToProcess.ToList();
            _validationAction = validationAction;
            _processingAction = processingAction;
            _validationCompleteToken = new ValidationCompleteToken();
            // Subscribing here routes every completion raised on the token back into this task.
            _validationCompleteToken.ValidationCompleted += ValidationCompleted;
            _skippedItems = new List<T>();
        }

        protected void Start()
        {
            ProcessItem();
        }

        protected virtual void TaskComplete()
        {
            if (OnTaskComplete != null)
            {
                OnTaskComplete(this, new CompletedTaskEventArgs<T>(_skippedItems));    
            }
        }

        protected virtual void TaskCanceled()
        {
            if (OnTaskComplete != null)
            {
                OnTaskComplete(this, new CanceledTaskEventArgs<T>());
            }
        }

        /// <summary>
        /// The head of the list is always the current item, because finished items are removed from
        /// index 0. A null element is read as the end of the run.
        /// </summary>
        T CurrentItem
        {
            get { return _itemsToProcess.FirstOrDefault(); }
        }

        void ProcessItem()
        {
            if (CurrentItem == null)
            {
                TaskComplete();
                return;
            }
            // Tells the validator whether this is the final item. With three items the flag goes
            // false, false, true.
            _validationCompleteToken.SetIsLastItem(_itemsToProcess.Count == 1);
            if (_defaultValidationAction != null)
            {
                AcceptValidationResult(_defaultValidationAction.Value);
                return;
            }
            // The callback must raise completion on the token, now or later, or the task stays
            // pending and never reports completion.
            _validationAction(CurrentItem, _validationCompleteToken);
        }

        void ValidationCompleted(object sender, ValidationCompleteEventArgs e)
        {
            TaskValidationResult result = e.Result;
            if(result.DoItForAll)
            {
                // Stored before the action is applied, so the next ProcessItem call already uses
                // the default.
                _defaultValidationAction = result.Action;
            }
            AcceptValidationResult(result.Action);
        }

        void AcceptValidationResult(TaskValidationAction action)
        {
            switch (action)
            {
                case TaskValidationAction.AbortTask:
                    TaskCanceled();
                    return;
                case TaskValidationAction.Accept:
                    // Processing runs before the removal so that CurrentItem still refers to the
                    // accepted item.
                    _processingAction(CurrentItem);
                    _itemsToProcess.RemoveAt(0);
                    ProcessItem();
                    return;
                case TaskValidationAction.RetryValidation:
                    // The item is not removed, so the validation callback is called again for the
                    // same item.
                    ProcessItem();
                    return;
                case TaskValidationAction.SkipItem:
                    _skippedItems.Add(CurrentItem);
                    _itemsToProcess.RemoveAt(0);
                    ProcessItem();
                    return;
            }
        }
    }

    internal abstract class TaskCompleteEventArgs<T> : EventArgs
    {
        public abstract bool IsCanceled { get; }
        /// <summary>
        /// Left null for a canceled run.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<T> SkippedItems { get; protected set; } 
    }

    internal class CanceledTaskEventArgs<T> : TaskCompleteEventArgs<T>
    {
        public override bool IsCanceled
        {
            get { return true; }
        }
    }

    internal class CompletedTaskEventArgs<T> : TaskCompleteEventArgs<T>
    {
        public CompletedTaskEventArgs(IList<T> skippedItems)
        {
            if (skippedItems != null)
            {
                // ReadOnlyCollection wraps the task's own skipped list rather than copying it.
                SkippedItems = new System.Collections.ObjectModel.ReadOnlyCollection<T>(skippedItems);
            }
        }

        public override bool IsCanceled
        {
            get { return false; }
        }
    }


    public class TaskValidationResult 
    {
        public TaskValidationAction Action { get; private set; }
        public bool DoItForAll { get; private set; }
        public object ActionParameter { get; set; }

        public TaskValidationResult(TaskValidationAction action, bool doItForAll)
        {
            // A default retry would loop forever: ProcessItem would reapply Retry to the same item
            // without ever validating it again.
            if (action == TaskValidationAction.RetryValidation && doItForAll)
                throw new ArgumentException();
            Action = action;
            DoItForAll = doItForAll;
        }
    }
}
