/*
 * Drives a progress dialog for one long operation: Run starts the work on a background task with a
 * cancellation token, the Cancel command signals that token, and a continuation returns to the UI
 * thread to close the dialog and run a follow-up. A failure keeps the dialog open, logs the error
 * and shows its message in Exception, which also turns EnableCancel off so that only closing
 * remains. SetCancellationTokenSource lets an outside source be used instead, closing the view
 * with a false result as soon as that source is cancelled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Welletec.Pilot.Core;
using Welletec.Pilot.VisualElements.Tools;
using log4net;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client
{
    internal class ProcessViewModel : PropertyChangedBase
    {
        private CancellationTokenSource _cancellationTokenSource;
        private readonly IDialogService _dialogService;
        private readonly ILog _loggrer = LogManager.GetLogger(typeof(ProcessViewModel));
        private bool _cancelationEnabled;
        private readonly DelegateCommand _cancelCommand;
        private readonly DelegateCommand _closeCommand;
        private string _exception;
        private string _solution;
        private string _mTitle = SpecialDirectoryProvider.ProductName;

        /// <summary>
        /// cancelationEnabled feeds both CanClose and EnableCancel; only Info is fixed, and the
        /// title, error and solution texts can change later.
        /// </summary>
        public ProcessViewModel(string info, string solution, IDialogService dialogService, bool cancelationEnabled = true)
        {
            Info = info;
            _solution = solution;
            _dialogService = dialogService;
            _cancelationEnabled = cancelationEnabled;
            _cancelCommand = new DelegateCommand(Cancel);
            _closeCommand = new DelegateCommand(Close);
        }

        public string WindowTitle
        {
            get =>  _mTitle;
            set
            {
                _mTitle = value;
                NotifyOfPropertyChange(()=> WindowTitle);
            }
        }

        public string Info { get; }

        public bool CanClose => _cancelationEnabled;

        public bool EnableCancel
        {
            // Becomes false once an error message is shown, even if cancellation was allowed; the
            // setter changes the shared flag without raising a change notification, and CanClose
            // reads the same flag.
            get => string.IsNullOrEmpty(Exception) && _cancelationEnabled;
            set => _cancelationEnabled = value;
        }

        public string Exception
        {
            get => _exception;
            set
            {
                _exception = value;
                NotifyOfPropertyChange(()=> Exception);
            }
        }

        public string Solution
        {
            get => _solution;
            set
            {
                _solution = value;
                NotifyOfPropertyChange(() => Solution);
            }
        }

        public ICommand CancelCommand => _cancelCommand;
        public ICommand CloseCommand => _closeCommand;

        private void Cancel()
        {
            // Once the view has a close result, cancelling does nothing.
            if (CloseResult != null)
                return;

            try
            {
                // Exceptions are ignored here, for example when the source was already disposed
                // after Run finished.
                _cancellationTokenSource?.Cancel();
            }
            catch (Exception)
            {
                //ignore
            }
        }

        private void Close()
        {
            CloseView(true);
        }

        public void Run(Action<CancellationToken> action, Action continueWithAction)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // A cancellation exception is swallowed only if this token was cancelled; any
                    // other exception, including a cancellation raised from a different token,
                    // goes to the general handler.
                    action.Invoke(_cancellationTokenSource.Token);
                }
                catch (OperationCanceledException) when (_cancellationTokenSource.IsCancellationRequested)
                {
                    // cancelled; the continuation closes the dialog
                }
                catch (Exception e)
                {
                    _loggrer.Error(e);
                    // The failure path cancels and disposes the source, then sets Exception
                    // through the UI thread because the view binds to it.
                    _cancellationTokenSource.Cancel(false);
                    _cancellationTokenSource.Dispose();
                    _dialogService.OnUiThread(() =>
                    {
                        Exception = GetExceptionMessage(e);
                    });
                }
            }, _cancellationTokenSource.Token).ContinueWith(s =>
            {
                _dialogService.OnUiThread(() =>
                {
                    // Closes only when no error was set, so a failed run stays open showing the
                    // message; continueWithAction runs in either case. The continuation has no
                    // options, so it also runs if the task was cancelled before it started.
                    if (string.IsNullOrEmpty(Exception))
                    {
                        CloseView(true);
                    }

                    continueWithAction?.Invoke();
                    _cancellationTokenSource.Dispose();
                });
            });
        }

        public void SetCancellationTokenSource(CancellationTokenSource cancellationTokenSource)
        {
            _cancellationTokenSource = cancellationTokenSource;
            // The registration runs CloseView(false) when this source is cancelled, on the thread
            // that calls Cancel, or at once if it is already cancelled.
            _cancellationTokenSource.Token.Register(() => CloseView(false));
        }
        
        private string GetExceptionMessage(Exception e)
        {
            if (e == null)
            {
                return null;
            }
            // Only one level is unwrapped: for a wrapper whose InnerException says "disk full",
            // "disk full" is shown whatever the wrapper's own message is.
            Exception exception = e;
            if (e.InnerException != null)
            {
                exception = e.InnerException;
            }
            return exception.Message;
        }
    }
}
