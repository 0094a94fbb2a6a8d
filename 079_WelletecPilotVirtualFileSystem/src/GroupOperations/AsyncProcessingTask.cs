using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.VirtualFileSystem.Utils;

namespace Welletec.Pilot.VirtualFileSystem.GroupOperations
{
    /// <summary>
    /// Like ProcessingTask, but the processing of an accepted item is asynchronous and gets the
    /// parameter of the validation result; the next item starts when that task ends.
    /// </summary>
    internal abstract class AsyncProcessingTask<T> where T : class
    {
        readonly List<T> _itemsToProcess;
        readonly Action<T, IValidationCompleteToken> _validationAction;
        readonly Func<T, object, Task> _processingAction;
        readonly IValidationCompleteTokenSource _validationCompleteToken;
        readonly List<T> _skippedItems;
        protected event EventHandler<TaskCompleteEventArgs<T>> OnTaskComplete;

        TaskValidationAction? _defaultValidationAction;
        object _defaultValidationActionParameter;

        protected AsyncProcessingTask(IEnumerable<T> itemsToProcess, Action<T, IValidationCompleteToken> validationAction, Func<T, object, Task> processingAction)
        {
            _itemsToProcess = itemsToProcess.ToList();
            _validationAction = validationAction;
            _processingAction = processingAction;
            _validationCompleteToken = new ValidationCompleteToken();
            _validationCompleteToken.ValidationCompleted += ValidationCompleted;
            _skippedItems = new List<T>();
        }

        protected void Start()
        {
            ProcessItem();
        }

        protected virtual void TaskComplete()
        {
            OnTaskComplete?.Invoke(this, new CompletedTaskEventArgs<T>(_skippedItems));
        }

        protected virtual void TaskCanceled()
        {
            OnTaskComplete?.Invoke(this, new CanceledTaskEventArgs<T>());
        }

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
            _validationCompleteToken.SetIsLastItem(_itemsToProcess.Count == 1);
            if (_defaultValidationAction != null)
            {
                AcceptValidationResult(_defaultValidationAction.Value, _defaultValidationActionParameter);
                return;
            }
            _validationAction(CurrentItem, _validationCompleteToken);
        }

        void ValidationCompleted(object sender, ValidationCompleteEventArgs e)
        {
            TaskValidationResult result = e.Result;
            if (result.DoItForAll)
            {
                _defaultValidationAction = result.Action;
                _defaultValidationActionParameter = result.ActionParameter;
            }
            AcceptValidationResult(result.Action, result.ActionParameter);
        }

        void AcceptValidationResult(TaskValidationAction action, object actionParameter)
        {
            switch (action)
            {
                case TaskValidationAction.AbortTask:
                case TaskValidationAction.FinishValidate:
                    TaskCanceled();
                    return;
                case TaskValidationAction.Accept:
                case TaskValidationAction.ContinueValidate:
                case TaskValidationAction.Signed:
                    // The next item is taken up on the caller's synchronization context once the
                    // processing task ends, whether it succeeded or failed.
                    var task = _processingAction(CurrentItem, actionParameter);
                    _itemsToProcess.RemoveAt(0);
                    task.ContinueWith(t => ProcessItem(), TaskEx.CurrentSyncronizationContextScheduler());
                    return;
                case TaskValidationAction.RetryValidation:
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
}
