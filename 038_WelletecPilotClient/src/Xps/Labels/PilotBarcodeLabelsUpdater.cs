/*
 * Refreshes the barcode and text-label files for a list of objects, sharing one helper and the
 * modifier supplied by the caller. A single object is updated synchronously without a progress
 * dialog. Two or more objects are processed on a thread-pool task that reports progress in a
 * dialog the user can cancel. Each update builds a PilotBarcodeLabelsModifier for one object and
 * runs its Update through the UI thread dispatcher, so all edits go into the shared _modifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.AgreementTask;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Dialogs;
using DialogOptions = Welletec.Pilot.Controls.Dialogs.DialogService.DialogOptions;
using Welletec.Pilot.XpsRender.BarcodeLabels;

namespace Welletec.Pilot.Client.Xps.Labels
{
    class PilotBarcodeLabelsUpdater
    {
        private readonly IList<IObject> _objects;
        private readonly IProjectionsRepository _repository;
        private readonly IFileContext _fileContext;
        private readonly IDialogService _dialogService;
        private readonly IExceptionListener _exceptionListener;
        private readonly IModifier _modifier;

        private readonly BarcodeLabelModifierHelper _helper;
        private ProgressViewModel _progressViewModel;

        private CancellationTokenSource _cancellationTokenSource;

        internal PilotBarcodeLabelsUpdater(IList<IObject> objects, IProjectionsRepository repository,
            IFileContext fileContext, IDialogService dialogService, IExceptionListener exceptionListener, IModifier modifier)
        {
            _objects = objects;
            _repository = repository;
            _fileContext = fileContext;
            _dialogService = dialogService;
            _exceptionListener = exceptionListener;
            _modifier = modifier;
            _helper = new BarcodeLabelModifierHelper();
        }

        /// <summary>
        /// An empty list completes at once. For one object, the returned task is already completed
        /// because the work ran before returning; no token source is created, so that update runs
        /// without cancellation.
        /// </summary>
        internal Task UpdateAsync()
        {
            if (!_objects.Any())
            {
                return Task.CompletedTask;
            }

            if (_objects.Count == 1)
            {
                var obj = _objects.FirstOrDefault();
                if (obj != null)
                {
                    Update(obj.Id);
                }

                return Task.CompletedTask;
            }
            
            // The token source must exist before the task starts, because StartUpdate reads it
            // before every object.
            ShowProgress(_objects.Count);
            _cancellationTokenSource = new CancellationTokenSource();
            return Task.Run(() => StartUpdate());
        }

        /// <summary>
        /// Cancellation is checked before each object, and the token is also passed into each
        /// update; an OperationCanceledException reaching this method stops the loop silently. Any
        /// other exception stops the remaining objects and is handed to the exception listener.
        /// </summary>
        private void StartUpdate()
        {
            try
            {
                foreach (var obj in _objects)
                {
                    _cancellationTokenSource.Token.ThrowIfCancellationRequested();
                    Update(obj.Id, System.Windows.Threading.DispatcherPriority.Background, true);
                    IncrementProgress();
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                _exceptionListener.HandleError(e);
            }
        }

        /// <summary>
        /// A new modifier wrapper and a new backend over the repository are created for each
        /// object, while all edits go through the shared _modifier. The Boolean result of Update is
        /// discarded.
        /// </summary>
        private void Update(Guid objectId, System.Windows.Threading.DispatcherPriority priority = System.Windows.Threading.DispatcherPriority.Normal,
                            bool withCancellationToken = false)
        {
            var modifier = new PilotBarcodeLabelsModifier(_repository, _fileContext, _helper, _dialogService.UiThreadDispatcher,
                new ModifierBackend(_repository.AsBackend()), objectId);
           // Batch runs pass Background priority and the token source, while single updates use
           // Normal priority and pass null.
           _dialogService.UiThreadDispatcher.Invoke(()=> modifier.Update(_modifier, withCancellationToken ? _cancellationTokenSource : null), priority);
        }

        private void ShowProgress(int total)
        {
            _progressViewModel = new ProgressViewModel(total, Client.Properties.Resources.UpdatingTextBlocks);
            _progressViewModel.Canceled += ProgressViewModelOnCanceled;
            _dialogService.OnUiThreadAsync(() =>
            {
                _dialogService.ShowDialog(_progressViewModel, DialogOptions.FixedSizeDialogOptions);
            });
        }

        /// <summary>
        /// The handler unsubscribes before cancelling, so a repeated cancel signal does not cancel
        /// the token or close the view a second time.
        /// </summary>
        private void ProgressViewModelOnCanceled(object sender, EventArgs e)
        {
            _progressViewModel.Canceled -= ProgressViewModelOnCanceled;
            _cancellationTokenSource.Cancel();
            ((Dialogs.IProgressListener)_progressViewModel).CloseView(false);
        }

        private void IncrementProgress()
        {
            if (_progressViewModel != null)
            {
                // The increment is marshalled to the UI thread because this method is called from
                // the worker loop.
                _dialogService.OnUiThread(() => _progressViewModel.IncrementProgress());
            }
        }
    }
}
