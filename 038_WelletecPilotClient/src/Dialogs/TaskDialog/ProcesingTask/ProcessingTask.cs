/*
 * Runs a list of items one at a time through a validation step and a processing step, driven by
 * answers sent back through a ValidationCompleteToken. ProcessItem hands the first item to the
 * validation action. The answer raised on the token comes back through ValidationCompleted to
 * AcceptValidationResult, which processes, skips, retries or aborts and then moves on. An answer
 * marked for all is stored and reused for the remaining items without asking again. The task ends
 * with completed arguments carrying the skipped items, or with canceled arguments on abort.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Welletec.Pilot.Client.Dialogs.TaskDialog.ProcesingTask
{
    /// <summary>
    /// Canceled results carry no skipped items.
    /// </summary>
    internal class CanceledTaskEventArgs<T> : TaskCompleteEventArgs<T>
    {
        public override bool IsCanceled { get { return true; } }
    }

    internal class CompletedTaskEventArgs<T> : TaskCompleteEventArgs<T>
    {
        public CompletedTaskEventArgs(IList<T> skippedItems)
        {
            if (skippedItems != null)
            {
                // ReadOnlyCollection wraps the list rather than copying it; a null list leaves
                // SkippedItems unset.
                SkippedItems = new ReadOnlyCollection<T>(skippedItems);
            }
        }

        public override bool IsCanceled { get { return false; } }
    }

    internal abstract class ProcessingTask<T> where T : class
    {
        private readonly List<T> _itemsToProcess;
        private readonly Action<T, IValidationCompleteToken> _validationAction;
        private readonly Action<T> _processingAction;
        private readonly IValidationCompleteTokenSource _validationCompleteToken;
        private readonly List<T> _skippedItems;

        private TaskValidationAction? _defaultValidationAction;

        protected event EventHandler<TaskCompleteEventArgs<T>> OnTaskComplete;

        protected ProcessingTask(IEnumerable<T> itemsToProcess, Action<T, IValidationCompleteToken> validationAction, Action<T> processingAction)
        {
            // The items are copied into a list that the task consumes from the front.
            _itemsToProcess = itemsToProcess.ToList();
            _validationAction = validationAction;
            _processingAction = processingAction;
            _validationCompleteToken = new ValidationCompleteToken();
            _validationCompleteToken.ValidationCompleted += ValidationCompleted;
            _skippedItems = new List<T>();
        }

        /// <summary>
        /// Each answer that moves on calls ProcessItem again from inside the event handler, so when
        /// answers arrive synchronously the whole run happens within Start on one call stack.
        /// </summary>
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

        private T CurrentItem
        {
            get
            {
                // Items are class types, so null here means the list is exhausted.
                return _itemsToProcess.FirstOrDefault();
            }
        }

        private void ProcessItem()
        {
            if (CurrentItem == null)
            {
                TaskComplete();
                return;
            }
            // Set before validation so the validation action can read IsLastItem for the current
            // item.
            _validationCompleteToken.SetIsLastItem(_itemsToProcess.Count == 1);
            if (_defaultValidationAction != null)
            {
                // A stored for-all answer bypasses the validation action entirely.
                AcceptValidationResult((TaskValidationAction)_defaultValidationAction);
            }
            else
            {
                _validationAction(CurrentItem, _validationCompleteToken);
            }
        }

        private void ValidationCompleted(object sender, ValidationCompleteEventArgs e)
        {
            TaskValidationResult result = e.Result;
            if (result.DoItForAll)
            {
                // The stored default applies from the next item on; this item is handled by the
                // call below.
                _defaultValidationAction = result.Action;
            }
            AcceptValidationResult(result.Action);
        }

        private void AcceptValidationResult(TaskValidationAction action)
        {
            switch (action)
            {
                case TaskValidationAction.AbortTask:
                    TaskCanceled();
                    break;

                case TaskValidationAction.Accept:
                    // Processing runs before removal, so CurrentItem is still the item that was
                    // validated.
                    _processingAction(CurrentItem);
                    _itemsToProcess.RemoveAt(0);
                    ProcessItem();
                    break;

                case TaskValidationAction.RetryValidation:
                    // Nothing is removed, so the same item is validated again.
                    ProcessItem();
                    break;

                case TaskValidationAction.SkipItem:
                    // The skipped item is recorded before removal, while CurrentItem still points
                    // at it.
                    _skippedItems.Add(CurrentItem);
                    _itemsToProcess.RemoveAt(0);
                    ProcessItem();
                    break;
            }
        }
    }

    /// <summary>
    /// Класс-токен обратного вызова, который инициализирует события ValidationComplete, создает/устанавливает результат выполнения этого события и реализует интерфейсы IValidationCompleteToken и IValidationComplete TokenSource
    /// </summary>
    public class ValidationCompleteToken : IValidationCompleteTokenSource, IValidationCompleteToken
    {
        private bool _isLastItem;
        private bool _deactivated;

        public bool IsLastItem { get { return _isLastItem; } }

        public event EventHandler<ValidationCompleteEventArgs> ValidationCompleted;

        public void RaiseValidationCompleted(TaskValidationResult result)
        {
            // After Deactivate, answers are dropped silently, and a task waiting on this token no
            // longer advances.
            if (ValidationCompleted != null && !_deactivated)
            {
                ValidationCompleted(this, new ValidationCompleteEventArgs(result));
            }
        }

        public void RaiseValidationCompleted(TaskValidationAction action)
        {
            // Answers sent by action alone never apply to all items.
            RaiseValidationCompleted(new TaskValidationResult(action, false));
        }

        /// <summary>
        /// The file operations' form (079), which the task dialogs answer through: its first four
        /// actions are these, the parameter is handed on.
        /// </summary>
        void VirtualFileSystem.GroupOperations.IValidationCompleteToken.RaiseValidationCompleted(VirtualFileSystem.GroupOperations.TaskValidationResult result)
        {
            // DoItForAll is passed on unchanged, so a RetryValidation with it set makes the
            // TaskValidationResult constructor throw.
            RaiseValidationCompleted(new TaskValidationResult((TaskValidationAction)result.Action, result.DoItForAll) { ActionParameter = result.ActionParameter });
        }

        void VirtualFileSystem.GroupOperations.IValidationCompleteToken.RaiseValidationCompleted(VirtualFileSystem.GroupOperations.TaskValidationAction action)
        {
            RaiseValidationCompleted((TaskValidationAction)action);
        }

        public void SetIsLastItem(bool value)
        {
            _isLastItem = value;
        }

        public void Deactivate()
        {
            _deactivated = true;
        }

    }
    /// <summary>
    /// Реализует обработчик событий ValidationCompleted
    /// </summary>
    public class ValidationCompleteEventArgs : EventArgs
    {
        public TaskValidationResult Result { get; private set; }
        public ValidationCompleteEventArgs(TaskValidationResult result)
        {
            Result = result;
        }
    }
    /// <summary>
    /// Класс TaskValidationResult используется для создания/получения результата выполнения действия проверки(валидации) в задаче
    /// </summary>
    public class TaskValidationResult
    {
        public TaskValidationAction Action { get; private set; }

        public bool DoItForAll { get; private set; }

        public object ActionParameter { get; set; }

        public TaskValidationResult(TaskValidationAction action, bool doItForAll)
        {
            // Retry for all is rejected because a stored retry default would validate the same
            // item again without end.
            if (action == TaskValidationAction.RetryValidation & doItForAll)
            {
                throw new ArgumentException();
            }
            Action = action;
            DoItForAll = doItForAll;
        }
    }
}
