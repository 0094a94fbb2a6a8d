/*
 * Runs a workflow-edit command in stages. Execute marks the command busy and awaits the workflow
 * folder id. It then lets the subclass fill the map from task kind to operation, gets the workflow
 * object from the subclass, and hands each operation the stages of its kind, all within one task
 * modifier. The modifier is applied, and the view closed, only when every operation reports
 * success. The busy flag feeds CanExecuteCore, and a change in connection state reloads the folder
 * id.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Client.Tasks.Commands;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Commands.TaskOperations;
using Welletec.Pilot.Controls;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.VisualElements.Tools.Commands;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.LocalStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Commands
{
    [Obsolete]
    class MixedTaskCommand : SimpleCommand
    {
        protected readonly WorkflowViewModelBase _model;
        protected readonly IDialogService _dialogService;
        protected readonly IContextWrapper _context;
        /// <summary>
        /// Empty until the first Execute, so CanExecute() returns true before then because All over
        /// no items is true. InitializeCommands fills it by indexer assignment, which replaces
        /// entries, so a repeated Execute never adds duplicate keys.
        /// </summary>
        protected readonly Dictionary<TaskKind, ITaskOperation> _operations = new Dictionary<TaskKind, ITaskOperation>();
        protected readonly IMultiSelectManager _multiSelectManager;
        private bool _isWorking;
        /// <summary>
        /// Null when the folder loader reports failure, in which case GetWorkflow passes Guid.Empty
        /// instead.
        /// </summary>
        internal Guid? _wfFolderId;

        public MixedTaskCommand(WorkflowViewModelBase model, IDialogService dialogService, IContextWrapper context, IMultiSelectManager multiSelectManager)
        {
            _model = model;
            _dialogService = dialogService;
            _context = context;
            _multiSelectManager = multiSelectManager;
            // The listener comes from the UI dispatcher, so ConnectionStateChanged runs on that
            // dispatcher.
            _context.GetConnectionListener(_dialogService.UiThreadDispatcher).ConnectionStateChanged += ConnectionStateChanged;
        }

        public bool IsWorking
        {
            get
            {
                return _isWorking;
            }
            private set
            {
                _isWorking = value;
                // Raising CanExecuteChanged makes the UI query the command again, and
                // CanExecuteCore then sees the new busy state.
                RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Async void, so callers cannot await it or catch its exceptions. The folder id must be
        /// loaded before InitializeCommands and GetWorkflow, because GetWorkflow reads _wfFolderId.
        /// </summary>
        public async override void Execute()
        {
            IsWorking = true;
            await Initialize();
            var modifier = _context.GetRepository().NewTaskModifier();
            INObject wfObject = GetWorkflow(modifier);
            bool result = true;
            // The loop runs every operation even after one fails, but any single false blocks
            // Apply. For example, Signing returning true and Regular returning false leaves
            // nothing applied and the view open.
            foreach (var operation in _operations)
            {
                if (!await ExecuteOperation(modifier, wfObject, operation.Key))
                    result = false;
            }
            if (result)
            {
                modifier.Apply();
                _model.CloseView(true);
            }
            // Cleared whether or not the changes were applied, which enables the command again.
            IsWorking = false;
        }

        public override bool CanExecute()
        {
            return _operations.Values.All(c => c.CanExecute());
        }

        // Every subclass overrides CanExecute(object), so the running check sits here.
        protected override bool CanExecuteCore(object parameter)
        {
            return !IsWorking && base.CanExecuteCore(parameter);
        }

        private async Task Initialize()
        {
            _wfFolderId = await LoadWorkflowCurrentFolder();
            InitializeCommands();
        }

        protected virtual void InitializeCommands()
        {
        }

        protected virtual INObject GetWorkflow(ITaskModifier modifier)
        {
            // The new workflow receives the Ids of the storage items behind the model's
            // attachments.
            var attachments = _model.AttachmentsManager.Attachments.Select(a => a.StorageItem).ToList();
            return modifier.NewWorkflow(_wfFolderId ?? Guid.Empty, _model.TaskTitle,
                _model.TaskDescription, attachments.Select(a => a.Id));
        }

        private async Task<bool> ExecuteOperation(TaskModifier modifier, INObject wfObject, TaskKind kind)
        {
            // A kind with no stages counts as success without calling its operation, and so does a
            // kind with no entry in the map.
            var stages = _model.Stages.Where(s => s.GetStageKind() == kind).ToList();
            if (!stages.Any())
                return true;
            var result = true;
            if (_operations.TryGetValue(kind, out var operation))
                result = await operation.Execute(stages, modifier, wfObject.Id);
            return result;
        }

        private Task<Guid?> LoadWorkflowCurrentFolder()
        {
            // Wraps the callback-based loader in a Task. TrySetResult makes any second callback a
            // no-op instead of an exception.
            var tcs = new TaskCompletionSource<Guid?>();
            var dispatcher = _dialogService.UiThreadDispatcher;
            var loader = new TaskWorkflowFolderLoader(_context.GetRepository(), 
                _context.GetConnectionListener(dispatcher), dispatcher);
            loader.Load(obj => tcs.TrySetResult(obj.Id), () => tcs.TrySetResult(null));
            return tcs.Task;
        }

        private async void ConnectionStateChanged(object sender, global::Welletec.Pilot.Common.Connection.ConnectionStateEventArgs e)
        {
            // The folder is reloaded only when the new state differs from the enum's default
            // value.
            if (e.State != default(ConnectionState))
                _wfFolderId = await LoadWorkflowCurrentFolder();
        }
    }
}
