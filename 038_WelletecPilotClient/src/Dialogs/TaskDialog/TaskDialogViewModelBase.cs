/*
 * Base for dialogs that ask about one item of a group operation. It exposes the file name, whether
 * more items follow, and a DoItForAll choice. ContinueCommand records the chosen action and closes
 * the view. RaiseValidationCompleted, which the close behaviour calls when the window closes,
 * sends that action together with DoItForAll to the token. Closing without a chosen action reports
 * SkipItem.
 */
using System;
using Welletec.Pilot.Client.Dialogs.TaskDialog.ViewModels;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Dialogs.TaskDialog
{
    public abstract class TaskDialogViewModelBase : PropertyChangedBase, IRaiseValidationCompleted
    {
        private readonly bool _hasItemsAhead;
        private readonly string _fileName;
        private bool _doItForAll;

        protected readonly IValidationCompleteToken _validationCompleteToken;
        /// <summary>
        /// Stays SkipItem unless ContinueCommand gets a non-null action, so closing the window any
        /// other way reports SkipItem.
        /// </summary>
        protected TaskValidationAction _resultAction = TaskValidationAction.SkipItem;

        private readonly DelegateCommand<TaskValidationAction?> _continueCommand;

        protected TaskDialogViewModelBase(string fileName, IValidationCompleteToken validationCompleteToken)
        {
            // A null token is rejected here, because the constructor reads IsLastItem from it and
            // the result is later reported through it.
            if (validationCompleteToken == null)
                throw new ArgumentNullException("validationCompleteToken");
            _validationCompleteToken = validationCompleteToken;
            // Read once, so HasItemsAhead does not follow later changes to the token.
            _hasItemsAhead = !_validationCompleteToken.IsLastItem;
            _fileName = fileName;
            _continueCommand = new DelegateCommand<TaskValidationAction?>(Continue);
        }

        public string FileName
        {
            get { return _fileName; }
        }

        public bool HasItemsAhead
        {
            get { return _hasItemsAhead; }
        }

        public bool DoItForAll
        {
            get { return _doItForAll; }
            set
            {
                _doItForAll = value;
                NotifyOfPropertyChange("DoItForAll");
            }
        }

        public System.Windows.Input.ICommand ContinueCommand
        {
            get { return _continueCommand; }
        }

        private void Continue(TaskValidationAction? action)
        {
            // A null parameter leaves the earlier action in place but still closes the view.
            if (action.HasValue)
                _resultAction = action.Value;
            CloseView(true);
        }

        /// <summary>
        /// Virtual, so a subclass can report a different result.
        /// </summary>
        public virtual void RaiseValidationCompleted()
        {
            var result = new TaskValidationResult(_resultAction, DoItForAll);
            _validationCompleteToken.RaiseValidationCompleted(result);
        }
    }
}
