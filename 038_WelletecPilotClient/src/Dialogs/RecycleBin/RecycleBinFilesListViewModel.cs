/*
 * Lists objects in the storage recycle bin and offers two actions, restore and permanent delete.
 * The root node and its recycle-bin search context are made together in CreateRootNode. Restore
 * asks for a target folder, checks it, and moves the selected object nodes' items there through
 * the base Move. The inherited delete command is replaced by a recycle-bin delete whose
 * availability is refreshed on every selection change.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Controls.ListView;
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Client.Dialogs.RecycleBin.Search;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.TasksNext.Templates;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Data;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Themes;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.ShellServer;
using Welletec.Pilot.VirtualFileSystem.Utils;
using System;
using System.IO;
using System.Linq;
using Welletec.Pilot.VirtualFileSystem;
using System.Windows.Input;
using Welletec.Pilot.Client.Controls.ListView;
using Welletec.Pilot.Client.TasksNext.Templates;
using Welletec.Pilot.Themes;
using Microsoft.Practices.Prism.Commands;
using static System.String;
using ITaskTemplateViewModel = Welletec.Pilot.Client.Tasks.TaskTemplates.ITaskTemplateViewModel;

namespace Welletec.Pilot.Client.Dialogs.RecycleBin
{
    internal class RecycleBinFilesListViewModel : ObjectsListViewModel, IRecycleBinContextMenuModel, ITaskTemplateViewModel
    {
        private readonly IPilotStorage _storage;
        /// <summary>
        /// Null until CreateRootNode runs, and replaced each time a new root node is built.
        /// </summary>
        private RecycleBinSearchExpressionContext _recycleBinSearchExpressionContext;
        private readonly DelegateCommand _restoreCommand;
        private readonly DelegateCommand _deleteFromRecycleBinCommand;

        public RecycleBinFilesListViewModel(IViewModelContext viewModelContext, INodeViewModelFactory nodeFactory) : base(viewModelContext, new ObjectsViewProperties(new PilotStorageTypeFilter(viewModelContext.Context, viewModelContext.DialogService.UiThreadDispatcher), true, null), nodeFactory)
        {
            _storage = viewModelContext.PilotStorage;

            _restoreCommand = new DelegateCommand(Restore, CanCut)
            {
                Caption = Resources.RestoreCommandCaption,
            };

            _deleteFromRecycleBinCommand = new DelegateCommand(Delete, CanDelete)
            {
                Icon = Icons.Instance.DeleteIcon,
                Caption = Resources.DeleteFormRecycleBinCommandCaption,
                InputGestureText = "Del"
            };
        }

        public RecycleBinSearchExpressionContext SearchExpressionContext => _recycleBinSearchExpressionContext;

        protected override IObjectListToolbarFiller ToolbarFiller => null;

        public ICommand RestoreCommand => _restoreCommand;

        /// <summary>
        /// Overrides the inherited delete so that the Del gesture and menu act on the recycle bin.
        /// </summary>
        public override ICommand DeleteCommand => _deleteFromRecycleBinCommand;

        /// <summary>
        /// The target must pass three checks before anything moves. It must be on this storage's
        /// virtual drive, it must not be the drive root, and the user must have Create access on
        /// it. Each failed check shows its own error and aborts.
        /// </summary>
        private void Restore()
        {
            var virtualDriveRoot = PathConverter.GetVirtualDriveRootPath(_storage);
            if (_dialogService.ShowOpenDirectoryDialog(Resources.RestoreDialogDescription, virtualDriveRoot, out var dirPath) == true)
            {
                if (!ShellClientConstants.IsVirtualDrivePathFor(dirPath, _storage.ClientName))
                {
                    _dialogService.ShowError(Resources.RestoreDialogOnlyToPilotStorageErrorMessage);
                    return;
                }

                // Path.GetDirectoryName returns null for a root path such as "X:\", so restoring
                // directly into the drive root is refused.
                if (Path.GetDirectoryName(dirPath) == null)
                {
                    _dialogService.ShowError(ProjectionsRepository.Properties.Resources.ProjectFilesNoCreateRootAccessStringFormat);
                    return;
                }

                var repository = _context.GetRepository();
                var access = _storage.GetObjectAccess(dirPath);
                if (!access.HasFlag(AccessLevel.Create))
                {
                    _dialogService.ShowError(Resources.RestoreDialogAccessDenied);
                    return;
                }

                // The checked path is mapped to its storage item id, and that item becomes the
                // move target.
                var id = _storage.GetStorageItemId(dirPath);
                var dObj = repository.GetObject(id);
                // Only selected object nodes are restored; other node kinds are skipped by OfType.
                Move(SelectedNodes.OfType<IObjectNodeViewModel>().Select(x => x.StorageItem), dObj, _context.GetRepository());
            }
        }

        protected override NodeViewModel CreateRootNode(IObject root, IContext context)
        {
            // The search context is stored before the root node gets it, so
            // SearchExpressionContext returns the same instance the root uses.
            _recycleBinSearchExpressionContext = new RecycleBinSearchExpressionContext(_viewModelContext.Context, _viewModelContext.DialogService);
            return new PilotStorageRecycleBinRootNodeViewModel(_viewModelContext, _nodeFactory, GetNodeViewModelBehaviorFactory(), _viewProperties, _context.SortingService, _recycleBinSearchExpressionContext);
        }

        protected override ObjectsContextMenuBase GetContextMenu()
        {
            return new RecycleBinContextMenu(this, _extentions, _context);
        }

        protected override void OnSelectionChanged()
        {
            base.OnSelectionChanged();
            // Only the delete command is refreshed here.
            _deleteFromRecycleBinCommand?.RaiseCanExecuteChanged();
        }
    }
}
