/*
 * Drives the styles browser in the sidebar: it lists style objects and style folders, keeps the
 * toolbar and context menu in step with the selection, and turns commands into calls on the style
 * holder and BimStylesService. Items come from the holder by object id, creating a style opens a
 * modeless settings window, and renames and deletes are written through the service. Whenever the
 * selection or the styles' active state changes, the commands are re-evaluated and the toolbar is
 * rebuilt, so the apply and disable buttons match the selected styles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Welletec.Pilot.BimViewer.Controls.Dialogs;
using Welletec.Pilot.BimViewer.Controls.ToolbarItems;
using Welletec.Pilot.BimViewer.Controls.Themes;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Controls.Tools.ContextMenu;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Viewer.BrowserControl;
using Welletec.Prism.Commands;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme.Tools;
using LayoutHelper = Welletec.Pilot.VisualElements.Tools.LayoutHelper;
using Welletec.Pilot.Bim.SDK.ModelTab.SidebarTab;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel;
using IDataObject = Welletec.Pilot.SDK.IDataObject;
using IToolbarBuilder = Welletec.Pilot.BimViewer.Controls.ToolbarItems.IToolbarBuilder;
using JournalItem = Welletec.Pilot.BimViewer.Viewer.CollisionsDetector.JournalItem;

namespace Welletec.Pilot.BimViewer.Viewer.BimStyles
{
    public class BimStylesViewModel : BrowserSideBarViewModel, IBimStylesTypeProvider
    {
        private readonly BimStylesService _bimStylesService;
        private readonly IBimStylesHolder _bimStylesHolder;
        private DelegateCommand _applyStylesCommand;
        private DelegateCommand _disableStylesCommand;
        private DelegateCommand _editStyleCommand;

        public BimStylesViewModel(IBimStylesHolder bimStylesHolder,
            IObjectsRepository repository,
            IObjectModifier objectModifier,
            Uri connectionString,
            IUpdateDataService updateDataService,
            IDialogService dialogService,
            IFileProvider fileProvider) :
            base(repository, dialogService, objectModifier, updateDataService, connectionString, nameof(BimStylesViewModel), SidebarTabIds.CollisionsDetectorTab, fileProvider)
        {
            // This instance is registered with the holder twice through SetStyleInterfaces, before
            // the commands and the toolbar are built.
            _bimStylesHolder = bimStylesHolder;
            _bimStylesService = new BimStylesService(repository, objectModifier);
            _bimStylesHolder.SetStyleInterfaces(this, this);
            
            // The commands must exist before InitToolbar runs, because the toolbar buttons bind
            // them.
            InitCommands();
            InitToolbar();
            // The item and folder types are read after the toolbar is built, and IsStyleType and
            // IsStyleFolderType compare names against them.
            _itemType = _repository.GetType("bim_style");
            _folderType = _repository.GetType("bim_styleFolder");
        }
        public Guid CoordinationModelId => _coordinationModelId;
        public ICommand EditStyleCommand => _editStyleCommand;
        public ICommand ApplyStylesCommand => _applyStylesCommand;
        public bool IsStyleFolderType(string name)
        {
            return _folderType.Name == name;
        }

        public bool IsStyleType(string name)
        {
            return _itemType.Name == name;
        }
        private void EditStyle()
        {
            // If a folder or nothing is selected, this gives null; CanEditStyle keeps the command
            // from running in that case.
            var journal = SelectedItem as BimStyle;
            EditStyle(journal);
        }

        /// <summary>
        /// Re-evaluates the commands and rebuilds the toolbar, so the apply and disable buttons
        /// follow the styles' new active state.
        /// </summary>
        public void NotifyStylesChanged()
        {
            InvalidateCommands();
            InitToolbar();
        }

        public void EditStyle(BimStyle journal)
        {
            ShowStyleSettings(journal, false);
        }

        /// <summary>
        /// Only the selected BimStyle items go to the holder, and the toolbar is rebuilt after the
        /// holder finishes, so the buttons are chosen again from the styles' IsActive values.
        /// </summary>
        public async void ApplyStyles()
        {
            await _bimStylesHolder.ApplyStyleAsync(SelectedItems.OfType<BimStyle>().ToList());
            InitToolbar();
        }

        public async void DisableStyles()
        {
            await _bimStylesHolder.DisableStyleAsync(SelectedItems.OfType<BimStyle>().ToList());
            InitToolbar();
        }

        /// <summary>
        /// The selection must be non-empty and made only of styles, so one selected folder disables
        /// both apply and disable, which share this check.
        /// </summary>
        public bool CanApplyStyles()
        {
            return SelectedItems?.Any()==true && SelectedItems.All(x=>x is BimStyle);
        }

        public void ShowStyleSettings(BimStyle styleItem, bool newStyle = true)
        {
            // The window is shown modelessly with Show, so this method returns at once, before the
            // user edits anything.
            var settingsWindow = new BimPureWindow
            {
                Title = newStyle
                    ? Resources.NewStylesTitle
                    : Resources.EditStyleTitle,
                Width = 600,
                MinWidth = 400,
                Height = 455,
                MinHeight = 405,
                ResizeMode = ResizeMode.CanResizeWithGrip,
                ShowInTaskbar = true,
                Owner = LayoutHelper.GetOwnerWindow(),
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            var viewModel = new BimStylesEditViewModel(settingsWindow, _bimStylesHolder, styleItem, _bimStylesService, _repository, _dialogService, newStyle);
            settingsWindow.Content = viewModel;
            // The view model becomes the window content, and this merged dictionary supplies the
            // templates that render it.
            settingsWindow.Resources.MergedDictionaries.Add(new SharedResourceDictionary { Source = new Uri("/Welletec.Pilot.Desktop;component/041/Viewer/BimStyles/BimStylesTemplates.xaml", UriKind.RelativeOrAbsolute) });
            settingsWindow.Show();
        }

        private bool CanEditStyle()
        {
            // Editing needs exactly one selected item, which must be a style, and Edit access to
            // it; Id is nullable and is read with Value.
            return SelectedItem is BimStyle journal && SelectedItems.Count() == 1 && _bimStylesService.HasRightsToEditStyle(journal.Id.Value);
        }

        protected void InitToolbar()
        {
            // The toolbar is rebuilt from scratch on each call, so the buttons shown depend on the
            // selection at that moment.
            ToolbarItems.Clear();
            IToolbarBuilder builder = new ToolbarBuilder(ToolbarItems);
            InitSortToolbar(ref builder);
            InitCreateToolbar(ref builder);
            builder.AddSeparator();
            var styleItems = SelectedItems.OfType<BimStyle>();
            // A mixed selection of active and inactive styles adds both the apply and the cancel
            // button; with no styles selected, neither is added.
            if (styleItems != null && styleItems.Any(x=>!x.IsActive))
                builder.AddButtonItem("miApplyStyle").WithCommand(_applyStylesCommand).WithShowCaption(false);
            if (styleItems != null && styleItems.Any(x => x.IsActive))
                builder.AddButtonItem("miCancelStyle").WithCommand(_disableStylesCommand).WithShowCaption(false);

            builder.AddButtonItem("miEditStyle").WithCommand(_editStyleCommand).WithShowCaption(false);
            InitCopyLinkToolbar(ref builder);
            builder.AddSeparator();
            InitCopyPastToolbar(ref builder);
            builder.AddSeparator();
            InitSharingToolbar(ref builder);
            InitDeleteToolbar(ref builder);
        }

        public override ImageSource CreateMenuIcon => Icons.Instance.AddNewJournalIcon;

        public override List<string> GetSortingProperties()
        {
            return new List<string>
            {
                "Date",
                "Name",
                "UserName"
            };
        }

        public override void OnItemUpdated(IDataObject dataObject)
        {
            base.OnItemUpdated(dataObject);
        }

        public override void OnItemRemoved(IDataObject dataObject)
        {
        }

        /// <summary>
        /// After the base handling, the commands and the toolbar are refreshed for the new
        /// selection.
        /// </summary>
        public override void OnSelectedItemChanged()
        {
            base.OnSelectedItemChanged();
            InvalidateCommands();
            InitToolbar();
        }

        public override void InvalidateCommands()
        {
            base.InvalidateCommands();
            _applyStylesCommand.RaiseCanExecuteChanged();
            _editStyleCommand.RaiseCanExecuteChanged();
        }

        protected override void InitCommands()
        {
            base.InitCommands();
            // Apply and disable share CanApplyStyles; InitToolbar and InitContextMenu decide which
            // of them is offered, based on IsActive.
            _editStyleCommand = new DelegateCommand(EditStyle, CanEditStyle)
            {
                Icon = Welletec.Pilot.Theme.Icons.Instance.EditIcon,
                Caption = Resources.EditStyle
            };
            _applyStylesCommand = new DelegateCommand(ApplyStyles, CanApplyStyles)
            {
                Caption = Resources.ApplyStyle,
                Icon = Icons.Instance.StyleBrushYes
            };
            _disableStylesCommand = new DelegateCommand(DisableStyles, CanApplyStyles)
            {
                Caption = Resources.DisableStyle,
                Icon = Icons.Instance.StyleBrushMinus
            };
        }

        public override void InitContextMenu(IContextMenuBuilder contextMenu)
        {
            var styleItems = SelectedItems.OfType<BimStyle>();
            if (styleItems != null && styleItems.Any(x => !x.IsActive))
                contextMenu.AddItem("miApplyStyle").WithCommand(_applyStylesCommand);
            if (styleItems != null && styleItems.Any(x => x.IsActive))
                contextMenu.AddItem("miDisableStyle").WithCommand(_disableStylesCommand);

            if (SelectedItems.Count() == 1 && SelectedItem is JournalItem)
            {
                contextMenu.AddItem("miEditStyle").WithCommand(_editStyleCommand);
                contextMenu.AddSeparator();               
            }
            base.InitContextMenu(contextMenu);
        }

        protected override IBrowserItem CreateItem(IDataObject source)
        {
            // Browser items are not built here; the holder returns its style object for the id.
            return _bimStylesHolder.GetStyle(source.Id);
        }

        /// <summary>
        /// Returns before the settings window closes. The second value is false here, and true for
        /// the folder created in CreateNewFolderCore.
        /// </summary>
        protected override (Guid, bool) CreateNewItemCore()
        {
            var itemId = Guid.NewGuid();
            var style = _bimStylesHolder.CreateEmptyStyle(itemId, _currentDirectory.Id);
            ShowStyleSettings(style);
            return (itemId, false);
        }

        protected override (Guid, bool) CreateNewFolderCore()
        {
            var journalFolderId = Guid.NewGuid();
            // Unlike a style, a folder is created and applied at once, with a default name, under
            // the current directory.
            _bimStylesService.CreateStyleFolder(_currentDirectory, journalFolderId, GetFolderDefaultName());
            return (journalFolderId, true);
        }

        protected override bool CanCreateItem()
        {
            // Create rights are checked on the root directory, not the current one, and no root
            // yet means no creation.
            if (_rootDirectory == null)
                return false;
            return _bimStylesService.HasRightsToCreateStyle(_rootDirectory.Id);
        }

        protected override void DeleteItem()
        {
            if (!CanDelete())
            {
                return;
            }

            // Worked example: an unnamed style by user U shows as "U - " plus its date in the
            // short general g format. A 50-character name is cut to its first 40 characters plus
            // three dots, and line breaks become spaces so each title stays on one line.
            var journalTitles = SelectedItems.Select(x => string.IsNullOrEmpty(x.Name)
                ? string.Format("{0} - {1:g}", x.UserName, x.Date)
                : ShortenDisplayTitle(x.Name))
                .Select(x => x.Replace(Environment.NewLine, " "))
                .ToList();

            // A single item is named in the question, while several are shown only by their count.
            string confirmation = journalTitles.Count == 1
                ? string.Format(Resources.DeleteJournalConfirmationFormatString, journalTitles[0])
                : string.Format(Resources.DeleteMultipleJournalsConfirmationFormatString, journalTitles.Count);
            // A null dialog result counts as a refusal.
            if (!(_dialogService.AskDeleteConfirmation(confirmation) ?? false))
            {
                return;
            }
            // Every selected item, folders included, is deleted by the service in one Apply.
            _bimStylesService.DeleteStyles(SelectedItems.Select(x=>x.Id.Value).ToList());
        }

        private string ShortenDisplayTitle(string title)
        {
            // Titles of up to 40 characters pass unchanged; a 45-character title becomes 40
            // characters plus "...", 43 in all.
            if (title.Length <= 40)
                return title;
            return title.Substring(0, 40) + "...";
        }

        protected override bool CanDelete()
        {
            // Deleting needs the same Create rights on the root as creating, not Edit rights on
            // the items.
            return SelectedItems?.Any() == true && CanCreateItem();
        }

        protected override bool CanEdit()
        {
            if (Items != null && SelectedItems != null && SelectedItems.Count() == 1 && SelectedItem != null)
            {
                // Editing a name needs one selected item, Edit access to it, and no edit already
                // under way.
                return _bimStylesService.HasRightsToEditStyle(SelectedItem.Id.Value) && !IsEditing;
            }
            return false;
        }

        protected override void SaveChanges()
        {
            // Nothing is saved unless exactly one item is selected.
            if (SelectedItem == null || SelectedItems.Count() > 1)
            {
                return;
            }

            // The name is written through the service after the base save, and the view is
            // refreshed so that sorting sees the new name.
            IsEditing = false;
            base.SaveChanges();
            _bimStylesService.EditName(SelectedItem.Name, SelectedItem.Id.Value);
            ItemsSource.View.Refresh();
        }

        protected override void NavigateToSelectedItem(IBrowserItem item)
        {
        }

        public override bool UpdateChildItem(IDataObject dataObject)
        {
            return false;
        }

        public override void InvalidateVersions(IReadOnlyList<FileVersion> versions, bool refresh = true, List<Guid> modelPartContext = null)
        {
        }

        public override void OnModelPartUnloaded(IModelPartInfo modelPartInfo, List<Guid> remarks)
        {
            base.OnModelPartUnloaded(modelPartInfo, remarks);
        }
        public void ModelPartStateUpdated(ModelPartsState state)
        {
        }

        public void CollisionsJournalStateUpdated(CollisionsState state)
        {
        }
    }
}
