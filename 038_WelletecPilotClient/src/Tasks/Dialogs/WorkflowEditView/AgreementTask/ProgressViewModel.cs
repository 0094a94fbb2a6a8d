/*
 * Backs a cancellable progress dialog that serves two progress-listener contracts. Callers either
 * advance Progress through the Increment and Reset methods or switch the bar to indeterminate.
 * Each such change re-evaluates whether the cancel command can run. When Progress reaches Total
 * and CloseOnProgressEqualsTotal is set, the view closes with a true result. Cancel sets
 * IsCanceled, which disables the command, and raises Canceled so the running work can stop.
 */
using System;
using System.Security.Cryptography;
using System.Windows.Input;
using Welletec.Pilot.Client.Dialogs;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.AgreementTask
{
    public class ProgressViewModel : PropertyChangedBase, ITitleProvider, IProgressListener, Client.Dialogs.SaveProjectDialog.IProgressListener
    {
        private int _total;
        private int _progress;
        private string _infoMessage;
        private readonly DelegateCommand _cancelCommand;
        private bool _isCanceled;
        public event EventHandler Canceled;
        private string _progressText;
        private bool _isIndeterminate;

        public ProgressViewModel(int total) : this(total, Welletec.Pilot.Client.Properties.Resources.CreatingSignatureRequestsTitle)
        {            
        }
        /// <summary>
        /// Chains with a total of 2, then turns IsProgressTextVisible off after the chained
        /// constructor has turned it on.
        /// </summary>
        public ProgressViewModel(string info, string title, string progressText) : this(2, title)
        {
            IsProgressTextVisible = false;
            InfoMessage = info;
            ProgressText = progressText;
        }

        private bool _isProgressTextVisible = true;
        private bool _closeOnProgressEqualsTotal = true;

        public ProgressViewModel(int total, string title)
        {
            IsProgressTextVisible = true;
            Title = title;
            // The command asks CanCancel again whenever InvalidateCancelCommand raises
            // CanExecuteChanged.
            _cancelCommand = new DelegateCommand(Cancel, CanCancel);
            _total = total;
        }

        public bool IsProgressTextVisible
        {
            get
            {
                // Indeterminate mode hides the text whatever was set. For this reason the Total
                // and IsIndeterminate setters also raise a change for this property.
                return _isProgressTextVisible && !IsIndeterminate;
            }
            set
            {
                _isProgressTextVisible = value;
                NotifyOfPropertyChange(nameof(IsProgressTextVisible));
            }
        }

        public bool CloseOnProgressEqualsTotal
        {
            get { return _closeOnProgressEqualsTotal; }
            set { _closeOnProgressEqualsTotal = value; }
        }

        public int Total
        {
            get { return _total; }
            set
            {
                _total = value;
                NotifyOfPropertyChange(() => Total);
                NotifyOfPropertyChange(nameof(IsProgressTextVisible));
            }
        }
        
        public bool IsIndeterminate
        {
            get
            {
                return _isIndeterminate;
            }
            set
            {
                _isIndeterminate = value;

                NotifyOfPropertyChange(() => IsIndeterminate);
                NotifyOfPropertyChange(nameof(IsProgressTextVisible));

                InvalidateCancelCommand();
            }
        }

        public int Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;

                NotifyOfPropertyChange(() => Progress);
                // Closing needs exact equality and is checked before Total is raised. With Total
                // 5, going from 4 to 7 via IncrementProgress(3) never closes the view; Total just
                // becomes 7.
                if (Progress == Total && CloseOnProgressEqualsTotal)
                {
                    CloseView(true);
                }
                if (Progress > Total)
                {
                    Total = Progress;
                }
                
                InvalidateCancelCommand();
            }
        }

        public string InfoMessage
        {
            get { return _infoMessage; }
            set
            {
                _infoMessage = value;
                NotifyOfPropertyChange(() => InfoMessage);
            }
        }

        public override string ToString()
        {
            return "AUIDProgressViewModel";
        }

        public ICommand CancelCommand { get { return _cancelCommand; } }

        public void IncrementProgress()
        {
            Progress++;
        }

        public void IncrementProgress(int count)
        {
            Progress += count;
        }

        public void SetInfoMessage(string info)
        {
            InfoMessage = info;
        }

        public void ResetProgress(int total)
        {
            // Total is set first so that the Progress = 0 assignment compares against the new
            // total. With a total of 0, this closes the view at once when
            // CloseOnProgressEqualsTotal is true.
            SetTotal(total);
            Progress = 0;
        }

        public void SetTotal(int total)
        {
            Total = total;
        }

        public void IncrementProgress(string newInfoMessage)
        {
            IncrementProgress();
            InfoMessage = newInfoMessage;
        }

        public void Cancel()
        {
            // IsCanceled is set before Canceled fires, so handlers already see the cancelled state
            // and a disabled command.
            IsCanceled = true;
            Canceled?.Invoke(this, EventArgs.Empty);
        }

        private bool CanCancel()
        {
            if (_isCanceled)
            {
                return false;
            }
            if (IsIndeterminate)
            {
                return true;
            }

            // Cancelling is refused from the last step on. With Total 5 it is allowed for Progress
            // 0 to 3 and refused at 4 and above.
            return Progress < Total - 1;
        }

        public string Title { get; set; }

        public bool IsCanceled
        {
            get
            {
                return _isCanceled;
            }
            set
            {
                _isCanceled = value;
                NotifyOfPropertyChange(nameof(IsCanceled));

                InvalidateCancelCommand();
            }
        }

        public string ProgressText
        {
            get
            {
                return _progressText;
            }
            set
            {
                _progressText = value;
                NotifyOfPropertyChange(nameof(ProgressText));
            }
        }

        private void InvalidateCancelCommand()
        {
            _cancelCommand?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Both listener interfaces declare CloseView, so each explicit implementation forwards to
        /// the base class's CloseView.
        /// </summary>
        void IProgressListener.CloseView(bool result)
        {
            base.CloseView(result);
        }

        void Client.Dialogs.SaveProjectDialog.IProgressListener.CloseView(bool result)
        {
            base.CloseView(result);
        }
    }
}
