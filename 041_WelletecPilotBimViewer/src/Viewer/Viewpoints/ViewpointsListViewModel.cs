using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Controls.Tools.ContextMenu;
using Welletec.Pilot.BimViewer.Controls.Themes;
using Welletec.Pilot.BimViewer.Controls.ToolbarItems;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Viewer.BrowserControl;
using Welletec.Pilot.SDK;
using Welletec.Prism.Commands;
using IExceptionListener = Welletec.Pilot.Common.IExceptionListener;

namespace Welletec.Pilot.BimViewer.Viewer.Viewpoints
{
    /// <summary>
    /// View-model for viewpoints browser list.
    /// </summary>
    public class ViewpointsListViewModel : BrowserSideBarViewModel, IDisposable
    {
        private readonly IViewpointsService _viewpointsService;

        private DelegateCommand _updateViewpointCommand;
        private DelegateCommand _editViewpointCommand;

        /// <summary>
        /// View-model for viewpoints browser list.
        /// </summary>
        /// <param name="repository"> Pilot repository. </param>
        /// <param name="modifier"> Pilot modifier. </param>
        /// <param name="dialogService"> Provides connection to app dialogs. </param>
        /// <param name="updateDataService"> Provides connection to delayed updates of data objects. </param>
        /// <param name="viewpointsService"> Provides methods for working with viewpoints. </param>
        /// <param name="clientInfo"> Client instance info. </param>
        /// <param name="uniqName"> Unique name for settings. </param>
        /// <param name="automationId"></param>
        public ViewpointsListViewModel(IObjectsRepository repository, IObjectModifier modifier,
            IDialogService dialogService, IUpdateDataService updateDataService, IViewpointsService viewpointsService,
            IClientInfo clientInfo, IExceptionListener exceptionListener, IFileProvider fileProvider, string uniqName, string automationId)
            : base(repository, dialogService, modifier, updateDataService, clientInfo.ConnectionString, uniqName, automationId, fileProvider)
        {
            _viewpointsService = viewpointsService;
            // The repository type names decide which objects this list treats as viewpoints and
            // which as folders.
            _itemType = _repository.GetType("bim_viewPoint");
            _folderType = _repository.GetType("bim_viewPointsFolder");
            InitCommands();
            InitToolbar();
        }
        private void UpdateViewpoint()
        {
            // Update acts only on a single selection; with several items selected, SelectedItem
            // alone would not say which one to update, so nothing happens.
            if (SelectedItems.Count() == 1)
            {
                if (SelectedItem is ViewpointItem viewpoint)
                {
                    _viewpointsService.UpdateViewpointAsync(viewpoint.Id.Value, GetViewpointPropertiesFlags(viewpoint));
                }
            }
        }

        /// <summary>
        /// Builds the set of parts to store from the item's checkbox flags. For example, a
        /// viewpoint with camera and clip planes checked yields CameraPosition | ClipPlanes.
        /// FullScreenshot is added whenever the item reports a stored screenshot, because the edit
        /// fields offer no checkbox for it.
        /// </summary>
        private ViewpointProperties GetViewpointPropertiesFlags(IViewpointItem viewpoint)
        {
            var flags = ViewpointProperties.None;
            if (viewpoint.HasStoredCameraPosition)
            {
                flags |= ViewpointProperties.CameraPosition;
            }

            if (viewpoint.HasStoredNodesVisibility)
            {
                flags |= ViewpointProperties.HiddenNodes;
            }

            if (viewpoint.HasStoredClipPlanes)
            {
                flags |= ViewpointProperties.ClipPlanes;
            }

            if (viewpoint.HasStoredLoadedStates)
            {
                flags |= ViewpointProperties.LoadedStates;
            }

            if (viewpoint.HasStoredFullScreenshot)
            {
                flags |= ViewpointProperties.FullScreenshot;
            }

            return flags;
        }

        /// <summary>
        /// Initializes the toolbar.
        /// </summary>
        protected void InitToolbar()
        {
            // Clearing first lets this method run again without doubling the buttons. Items appear
            // in the order they are added: sort, create, update, edit, copy link, copy/paste,
            // sharing, delete.
            ToolbarItems.Clear();
            Controls.ToolbarItems.IToolbarBuilder toolbarBuilder = new Controls.ToolbarItems.ToolbarBuilder(ToolbarItems);
            InitSortToolbar(ref toolbarBuilder);
            InitCreateToolbar(ref toolbarBuilder);
            toolbarBuilder.AddSeparator();
            // _updateViewpointCommand and _editViewpointCommand must already exist, so
            // InitCommands has to run before InitToolbar, as the constructor does.
            toolbarBuilder.AddButtonItem("miUpdateModelViewpoint").WithCommand(_updateViewpointCommand).WithShowCaption(false);
            toolbarBuilder.AddButtonItem("miEditModelViewpoint").WithCommand(_editViewpointCommand).WithShowCaption(false);
            InitCopyLinkToolbar(ref toolbarBuilder);
            toolbarBuilder.AddSeparator();
            InitCopyPastToolbar(ref toolbarBuilder);
            toolbarBuilder.AddSeparator();
            InitSharingToolbar(ref toolbarBuilder);
            InitDeleteToolbar(ref toolbarBuilder);
        }
        /// <summary>
        /// Menu addition icon.
        /// </summary>
        public override ImageSource CreateMenuIcon => Icons.Instance.AddViewPointIcon;

        /// <summary>
        /// Sorting settings.
        /// </summary>
        public override List<string> GetSortingProperties()
        {
            return new List<string>
            {
                nameof(BrowserItem.Date),
                nameof(ViewpointItem.Name),
                nameof(ViewpointItem.UserName)
            };
        }

        /// <summary>
        /// Called with extended view-model when existing viewpoint has been updated.
        /// </summary>
        /// <param name="dataObject">The <see cref="IDataObject" />.</param>
        public override void OnItemUpdated(IDataObject dataObject)
        {
            // Nothing is added to the base behaviour; the item itself refreshes its cached state
            // in ViewpointItem.Update.
            base.OnItemUpdated(dataObject);
        }

        /// <summary>
        /// Called with extended view-model when existing viewpoint has been removed.
        /// </summary>
        /// <param name="dataObject">The <see cref="IDataObject" />.</param>
        public override void OnItemRemoved(IDataObject dataObject)
        {
        }
        /// <summary>
        /// When SelectedItem was changed.
        /// </summary>
        public override void OnSelectedItemChanged()
        {
            // Command availability depends on the selection count and the edit rights of the
            // selected item, so the commands are re-evaluated on every selection change.
            base.OnSelectedItemChanged();
            InvalidateCommands();
        }
        /// <summary>
        /// Updates the command availability and raises the CanCommandChanged event.
        /// </summary>
        public override void InvalidateCommands()
        {
            base.InvalidateCommands();
            // These two commands belong to this class, so the base invalidation does not cover
            // them and they are raised here.
            _updateViewpointCommand.RaiseCanExecuteChanged();
            _editViewpointCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Initializes commands.
        /// </summary>
        protected override void InitCommands()
        {
            base.InitCommands();
            // Update and edit share CanEdit: both need exactly one selected item with edit rights,
            // and neither is allowed while an edit is in progress.
            _updateViewpointCommand = new DelegateCommand(UpdateViewpoint, CanEdit)
            {
                Caption = Resources.UpdateModelViewpoint,
                Icon = Icons.Instance.UpdateViewPointIcon,
            };
            _editViewpointCommand = new DelegateCommand(StartEditing, CanEdit)
            {
                Caption = Resources.Edit,
                Icon = Welletec.Pilot.Theme.Icons.Instance.EditIcon,
            };
        }

        /// <summary>
        /// Initializes a new <see cref="ContextMenu"/>
        /// </summary>
        public override void InitContextMenu(IContextMenuBuilder contextMenu)
        {
            // Update and edit entries are offered only for a single viewpoint, not for folders or
            // multi-selection, and they are placed above the base menu entries.
            if (SelectedItems.Count() == 1 && SelectedItem is ViewpointItem)
            {
                contextMenu.AddItem("miUpdateModelViewpoint").WithCommand(_updateViewpointCommand);
                contextMenu.AddItem("miEditModelViewpoint").WithCommand(_editViewpointCommand);
                contextMenu.AddSeparator();
            }
            base.InitContextMenu(contextMenu);
        }
        /// <summary>
        /// Creates viewpoint
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        protected override IBrowserItem CreateItem(IDataObject source)
        {
            return new ViewpointItem(source, _viewpointsService, this);
        }
        /// <summary>
        /// Creates viewpoint
        /// </summary>
        /// <returns>Tuple: Viewpoint Id, Flag value indicates that Viewpoint has been added via keyboard navigation</returns>
        protected override (Guid, bool) CreateNewItemCore()
        {
            // The flag in the returned tuple is always true here. The new item is created in the
            // directory currently open and is given the default name.
            return (_viewpointsService.CreateViewpoint(_currentDirectory.Id, GetItemDefaultName(), false), true);
        }
        /// <summary>
        /// Creates viewpoint folder
        /// </summary>
        /// <returns>Tuple: Viewpoint directory Id, Flag value indicates that ViewpointDirectory has been added via keyboard navigation</returns>
        protected override (Guid, bool) CreateNewFolderCore()
        {
            return (_viewpointsService.CreateViewpointFolder(_currentDirectory.Id, GetFolderDefaultName()), true);
        }
        /// <summary>
        /// Can creates viewpoint
        /// </summary>
        /// <returns></returns>
        protected override bool CanCreateItem()
        {
            // Until the root directory has loaded there is no place to create items in, so
            // creation stays disabled.
            if (_rootDirectory == null)
                return false;

            return _viewpointsService.HasRightsToCreateViewpoints(_currentDirectory.Id);
        }

        /// <summary>
        /// Deletes viewpoints and viewpoint directories
        /// </summary>
        protected override void DeleteItem()
        {
            if (SelectedItems.Count() == 0)
                return;

            // The confirmation names only SelectedItem, even when several items are selected. An
            // unnamed item is shown as "user - short date". Names longer than 40 characters are
            // cut to 40 plus "...", so a 55-character name shows its first 40 characters.
            string name = string.IsNullOrEmpty(SelectedItem.Name)
                ? $"{SelectedItem.UserName} - {SelectedItem.Date:g}"
                : SelectedItem.Name.Length > 40
                    ? $"{SelectedItem.Name.Substring(0, 40)}..."
                    : SelectedItem.Name;

            // Line breaks are flattened so that a multi-line name stays on one line in the dialog.
            name = name?.Replace(Environment.NewLine, " ");
            var message = string.Format(Resources.DeleteViewpointConfirmationFormatString, name);

            // If the dialog returns null, GetValueOrDefault treats it as a refusal.
            var deleteConfirmed = _dialogService.AskDeleteConfirmation(message, null).GetValueOrDefault();
            if (!deleteConfirmed)
                return;

            // All selected ids go to the service in one call; the ids are copied to a list before
            // the call.
            _viewpointsService.DeleteViewpointsAsync(
                    SelectedItems.Select(x => x.Id.Value).ToList()
            );
        }

        /// <summary>
        /// Can clears viewpoints and viewpoint directories
        /// </summary>
        protected override bool CanDelete()
        {
            // Delete needs every selected item, folders included, to have edit rights; a single
            // item without rights disables the whole delete.
            return Items != null && SelectedItems != null &&
                   SelectedItems.Any() &&
                   SelectedItems.All(x => x != null && _viewpointsService.HasRightsToEditViewpoint(x.Id.Value));
        }

        /// <summary>
        /// Can edits selected items
        /// </summary>
        protected override bool CanEdit()
        {
            return Items != null && SelectedItems != null &&
                   SelectedItems.Count() == 1 &&
                   _viewpointsService.HasRightsToEditViewpoint(SelectedItem.Id.Value) &&
                   !IsEditing;
        }
        /// <summary>
        /// Saves edited viewpoint or viewpoint folder
        /// </summary>
        protected override void SaveChanges()
        {
            base.SaveChanges();
            // IsEditing is cleared only for a viewpoint or a folder, so any other item type leaves
            // the panel in edit mode.
            if (SelectedItems.Count() == 1)
            {
                
                if(SelectedItem is ViewpointItem viewpoint)
                {
                    IsEditing = false;
                    // The name and the flags are sent together, so unchecking a box in the edit
                    // fields changes what the viewpoint stores.
                    _viewpointsService.EditViewpointAsync(SelectedItem.Id.Value, GetViewpointPropertiesFlags(viewpoint), SelectedItem.Name);
                }
                else if(SelectedItem is BrowserFolderItem)
                {
                    IsEditing = false;
                    _viewpointsService.EditViewpointFolder(SelectedItem.Id.Value, SelectedItem.Name);
                }
                    
            }
        }

        /// <summary>
        /// Moves Viewer to selected viewpoint
        /// </summary>
        protected override void NavigateToSelectedItem(IBrowserItem item)
        {
            // Navigation with no item is ignored, which leaves the camera untouched.
            if (item == null)
                return;

            _viewpointsService.NavigateToViewpointAsync(item.Id.Value);
        }
    }
}
