/*
 * Keeps one list of the recent BIM server and CAD farm operations, filled by Refresh, which the
 * timer tick, tab activation and each finished cancel or repeat request call. Refresh reads both
 * sources one after the other, merges and sorts the rows, and posts them to the dispatcher, where
 * SetOperations rebuilds the collection and puts the selection back. Setting SelectedOperation
 * starts a rights check, and its result in _canEditSelected enables or disables both commands.
 * Reads and requests share one CancellationTokenSource, which Dispose cancels after stopping the
 * timer; after that, Refresh returns at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Data.AsyncServices;
using Welletec.Pilot.BimViewer.Security;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.SDK;
using Welletec.Prism.Commands;
using AccessLevel = Welletec.Pilot.DataClasses.AccessLevel;

namespace Welletec.Pilot.BimViewer.Manager.ServerOperationsTabView
{
    /// <summary>
    /// The manager's server operations tab: the recent operations of the BIM server and of the CAD
    /// farm in one list, newest first, read again on a timer while the tab is active, with cancel
    /// and repeat of the selected operation.
    /// </summary>
    public class ServerOperationsViewModel : PropertyChangedBase, IDisposable
    {
        /// <summary>
        /// Each source is asked for at most 100 operations from offset 0, so the merged list holds
        /// up to 200 rows; for example, 100 server and 40 CAD operations give 140 rows.
        /// </summary>
        private const int OperationsLimit = 100;
        private static readonly TimeSpan RefreshInterval = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Passed to both list reads in Refresh, but not to the cancel or repeat requests.
        /// </summary>
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

        private readonly IObjectsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IRequestExceptionListener _exceptionListener;
        private readonly IServerManagerService _serverManagerService;
        private readonly ISecurityService _securityService;
        private readonly IOperationTimer _timer;
        /// <summary>
        /// Cancelled only in Dispose, so the catch filters ignore a cancellation only after
        /// disposal; any other OperationCanceledException reaches the exception listener.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private readonly DelegateCommand _cancelCommand;
        private readonly DelegateCommand _repeatCommand;
        private ServerOperationItem _selectedOperation;
        private bool _canEditSelected;
        /// <summary>
        /// Keeps tick reads from overlapping. It is cleared in finally, so a failed read does not
        /// block later ticks.
        /// </summary>
        private bool _isLoading;

        public ServerOperationsViewModel(IObjectsRepository repository,
            IContextThreadDispatcher dispatcher,
            IRequestExceptionListener exceptionListener,
            IServerManagerService serverManagerService,
            ISecurityService securityService,
            IDialogService dialogService)
        {
            _repository = repository;
            _dispatcher = dispatcher;
            _exceptionListener = exceptionListener;
            _serverManagerService = serverManagerService;
            _securityService = securityService;
            Operations = new ObservableCollection<ServerOperationItem>();
            _cancelCommand = new DelegateCommand(CancelSelected, CanCancelSelected);
            _repeatCommand = new DelegateCommand(RepeatSelected, CanRepeatSelected);

            // The manager tab starts active, so the list is read at once and then on each tick.
            _timer = dialogService.NewTimer(RefreshInterval);
            _timer.Tick += (s, e) => Refresh();
            _timer.Start();
            Refresh();
        }

        public ObservableCollection<ServerOperationItem> Operations { get; }

        public ServerOperationItem SelectedOperation
        {
            get => _selectedOperation;
            set
            {
                _selectedOperation = value;
                NotifyOfPropertyChange(nameof(SelectedOperation));
                // The rights check runs on every selection change, including a change to null, and
                // disables both commands until its result arrives.
                UpdateEditRights(value);
            }
        }

        public ICommand CancelCommand => _cancelCommand;

        public ICommand RepeatCommand => _repeatCommand;

        public override string ToString() => Properties.Resources.ProcessingTasks;

        /// <summary>
        /// An inactive tab stops reading the list; activating it reads it at once.
        /// </summary>
        public void SetIsActive(bool isActive)
        {
            if (isActive)
            {
                _timer.Start();
                Refresh();
            }
            else
            {
                _timer.Stop();
            }
        }

        /// <summary>
        /// A read still running when the next tick comes is not started twice.
        /// </summary>
        private async void Refresh()
        {
            if (_isLoading || _cancellationTokenSource.IsCancellationRequested)
                return;

            _isLoading = true;
            try
            {
                var token = _cancellationTokenSource.Token;
                // The CAD read waits for the server read; if the first read throws, the second is
                // not made and the shown list stays as it was.
                var operations = await _serverManagerService.GetRecentServerOperationsAsync(OperationsLimit, 0, token, RequestTimeout);
                var cadOperations = await _serverManagerService.GetRecentCadOperationsAsync(OperationsLimit, 0, token, RequestTimeout);
                // LINQ ordering is stable, so operations with equal time stamps keep server rows
                // ahead of CAD rows.
                var items = operations.Select(o => new ServerOperationItem(o, false))
                    .Concat(cadOperations.Select(o => new ServerOperationItem(o, true)))
                    .OrderByDescending(i => i.Operation.TimeStampUtc)
                    .ToList();
                _dispatcher.BeginInvoke(() => SetOperations(items));
                // Null goes to the listener after each successful read, and the exception after a
                // failed one.
                _exceptionListener.OnError(null);
            }
            catch (OperationCanceledException) when (_cancellationTokenSource.IsCancellationRequested)
            {
            }
            catch (Exception e)
            {
                _exceptionListener.OnError(e);
            }
            finally
            {
                _isLoading = false;
            }
        }

        /// <summary>
        /// The selection is kept on the operation with the same id in the new list, with its edit
        /// rights: a list bound to SelectedOperation sets it to null when Operations is cleared.
        /// </summary>
        private void SetOperations(IReadOnlyList<ServerOperationItem> items)
        {
            // Saved before Clear, because a bound list may set SelectedOperation to null there,
            // and that runs UpdateEditRights and resets _canEditSelected.
            var selectedId = _selectedOperation?.Operation.Id;
            var canEditSelected = _canEditSelected;
            Operations.Clear();
            foreach (var item in items)
            {
                // The name is looked up again on every refresh; an unknown person leaves UserName
                // null.
                item.UserName = _repository.GetPerson(item.Operation.UserId)?.ActualName;
                Operations.Add(item);
            }

            // The field is written directly so that no new rights check starts. Example: a
            // selected operation that has dropped out of the latest 200 leaves the selection null.
            _selectedOperation = Operations.FirstOrDefault(i => i.Operation.Id == selectedId);
            // The saved rights apply only when the same id is found again; otherwise they become
            // false.
            _canEditSelected = canEditSelected && _selectedOperation != null;
            NotifyOfPropertyChange(nameof(SelectedOperation));
            RaiseCommandsChanged();
        }

        /// <summary>
        /// Cancel and repeat are offered only to whoever may edit the processed object.
        /// </summary>
        private async void UpdateEditRights(ServerOperationItem item)
        {
            // Cleared before the await so that neither command can run on the previous item's
            // rights while the object loads.
            _canEditSelected = false;
            RaiseCommandsChanged();
            if (item == null)
                return;

            try
            {
                var dataObject = await _repository.GetObjectAsync(item.Operation.IfcObjectId, _dispatcher);
                // The result is dropped unless the same item instance is still selected when the
                // object arrives.
                if (item != _selectedOperation)
                    return;
                // A missing object gives no edit rights.
                _canEditSelected = dataObject != null && _securityService.HasAccess(dataObject, AccessLevel.Edit);
                RaiseCommandsChanged();
            }
            catch (Exception e)
            {
                _exceptionListener.OnError(e);
            }
        }

        private bool CanCancelSelected()
        {
            // Cancel applies only to an operation still running, and Repeat only to a complete
            // one, so at most one of the two is enabled for a row.
            return _canEditSelected && _selectedOperation != null && !_selectedOperation.Operation.Status.IsCompleteStatus();
        }

        private bool CanRepeatSelected()
        {
            return _canEditSelected && _selectedOperation != null && _selectedOperation.Operation.Status.IsCompleteStatus();
        }

        private void CancelSelected()
        {
            // Read from the field; the command's CanExecute has already required a selection with
            // edit rights.
            var item = _selectedOperation;
            var token = _cancellationTokenSource.Token;
            // The CAD flag of the row selects the CAD farm endpoint or the BIM server endpoint for
            // the same operation id.
            Request(item.IsCadOperation
                ? _serverManagerService.RequestCancelCadProcessingAsync(item.Operation.Id, token)
                : _serverManagerService.RequestCancelProcessingAsync(item.Operation.Id, token));
        }

        private void RepeatSelected()
        {
            var item = _selectedOperation;
            var token = _cancellationTokenSource.Token;
            Request(item.IsCadOperation
                ? _serverManagerService.RequestRepeatCadProcessingAsync(item.Operation.Id, token)
                : _serverManagerService.RequestRepeatProcessingAsync(item.Operation.Id, token));
        }

        /// <summary>
        /// The new state of the operation is seen through the next read of the list.
        /// </summary>
        private async void Request(Task request)
        {
            try
            {
                await request;
                // If a read is already running, this call returns at once, and the change shows on
                // the next tick.
                Refresh();
            }
            catch (OperationCanceledException) when (_cancellationTokenSource.IsCancellationRequested)
            {
            }
            catch (Exception e)
            {
                _exceptionListener.OnError(e);
            }
        }

        private void RaiseCommandsChanged()
        {
            _cancelCommand.RaiseCanExecuteChanged();
            _repeatCommand.RaiseCanExecuteChanged();
        }

        public void Dispose()
        {
            // The timer stops first so that no tick starts a read while the token is cancelled.
            _timer.Stop();
            // Pending reads and requests then end quietly through the cancellation catch filters.
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
        }
    }

    /// <summary>
    /// One row of the operations list: the operation, whether the CAD farm runs it, and its
    /// initiator's name.
    /// </summary>
    public class ServerOperationItem
    {
        public ServerOperationItem(ServerOperation operation, bool isCadOperation)
        {
            Operation = operation;
            IsCadOperation = isCadOperation;
        }

        public ServerOperation Operation { get; }

        public bool IsCadOperation { get; }

        /// <summary>
        /// The only settable member; SetOperations fills it on the dispatcher before the row is
        /// added.
        /// </summary>
        public string UserName { get; set; }
    }
}
