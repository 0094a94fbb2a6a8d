/*
 * Walks a list of items one at a time. Each item goes first to a validation callback, and the
 * answer arrives later through the shared token's ValidationCompleted event; it decides whether
 * the item is processed, skipped, validated again, or the whole run is cancelled. Processing is
 * asynchronous, and the next item is handled from a continuation of the processing task, scheduled
 * through TaskEx.CurrentSyncronizationContextScheduler. An answer marked DoItForAll is remembered
 * and replayed for every later item without calling the validator. Subclasses call Start and learn
 * the outcome through OnTaskComplete, which carries either the skipped items or a cancellation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Client.Dialogs.TaskDialog.ProcesingTask
{
    abstract class TaskCompleteEventArgs<T> : EventArgs
    {
        public abstract bool IsCanceled { get;  }

        public ReadOnlyCollection<T> SkippedItems { get; protected set; }
    }

    abstract class AsyncProcessingTask<T> where T :class
    {
        protected event EventHandler<TaskCompleteEventArgs<T>> OnTaskComplete;

        private readonly List<T> _itemsToProcess;
        private readonly Action<T, IValidationCompleteToken> _validationAction;
        private readonly Func<T, object, Task> _processingAction;
        private readonly IValidationCompleteTokenSource _validationCompleteToken;


        /// <summary>
        /// Set once an answer has DoItForAll; from then on ProcessItem bypasses the validation
        /// callback and reapplies this action with its parameter.
        /// </summary>
        private TaskValidationAction? _defaultValidationAction;
        private object _defaultValidationActionParameter;

        /// <summary>
        /// The head of the list is the current item, because handled items are removed from the
        /// front; null here means the list is exhausted.
        /// </summary>
        private T CurrentItem
        {
            get
            {
                return _itemsToProcess.FirstOrDefault();
            }
        }
        private bool IsLastItem 
        { 
            get 
            { 
                return _itemsToProcess.Count == 1;
            }
        }

        private readonly List<T> _skippedItems;

        protected AsyncProcessingTask(IEnumerable<T> itemsToProcess,
            Action<T, IValidationCompleteToken> validationAction,
            Func<T, object, Task> processingAction)
        {
            _itemsToProcess = itemsToProcess.ToList();
            _validationAction = validationAction;
            _processingAction = processingAction;
            _validationCompleteToken = new ValidationCompleteToken();
            _validationCompleteToken.ValidationCompleted += ValidationCompleted;

            _skippedItems = new List<T>();
        }

        protected virtual void Start()
        {
            ProcessItem();
        }

        private void ProcessItem()
        {
            // The run ends normally here, reporting the skipped items collected so far.
            if (CurrentItem == null)
            {
                TaskComplete();
                return;
            }

            // The token is told whether this is the final item before validation starts.
            _validationCompleteToken.SetIsLastItem(IsLastItem);

            if (_defaultValidationAction.HasValue)
            {
                AcceptValidationResult(_defaultValidationAction.Value,
                    _defaultValidationActionParameter);
                return;
            }

            _validationAction(CurrentItem, _validationCompleteToken);
        }

        protected virtual void TaskComplete()
        {
            OnTaskComplete?.Invoke(this, new CompletedTaskEventArgs<T>(_skippedItems));
        }

        protected virtual void TaskCanceled()
        {
            OnTaskComplete?.Invoke(this, new CanceledTaskEventArgs<T>());
        }

        private void ValidationCompleted(object sender, ValidationCompleteEventArgs e)
        {
            var validationResult = e.Result;
            if (validationResult.DoItForAll)
            {
                _defaultValidationActionParameter = validationResult.ActionParameter;
                _defaultValidationAction = validationResult.Action;
            }
            AcceptValidationResult(validationResult.Action,
                validationResult.ActionParameter);
        }

        private void AcceptValidationResult(TaskValidationAction action, object actionParameter)
        {
            switch (action)
            {
                // Both answers cancel the run: the remaining items stay unprocessed and
                // TaskCanceled fires instead of TaskComplete.
                case TaskValidationAction.AbortTask:
                case TaskValidationAction.FinishValidate:
                    TaskCanceled();
                    break;
                case TaskValidationAction.Accept:
                case TaskValidationAction.ContinueValidate:
                case TaskValidationAction.Signed:
                    // The processing task is created while the item is still at the head, because
                    // CurrentItem reads the head; ContinueWith then runs ProcessItem whether the
                    // task succeeded or failed.
                    var task = _processingAction(CurrentItem, actionParameter);
                    _itemsToProcess.RemoveAt(0);
                    task.ContinueWith(t => ProcessItem(), TaskEx.CurrentSyncronizationContextScheduler());
                    break;
                case TaskValidationAction.RetryValidation:
                    // The item stays at the head, so ProcessItem hands it to validation again.
                    ProcessItem();
                    break;
                case TaskValidationAction.SkipItem:
                    // Skipped items are collected, and CompletedTaskEventArgs hands them to the
                    // OnTaskComplete handlers.
                    _skippedItems.Add(CurrentItem);
                    _itemsToProcess.RemoveAt(0);
                    ProcessItem();
                    break;
            }
        }
    }
}
