/*
 * Runs a dialog that creates or edits a BIM style, which is a named list of search-set entries,
 * each with a color and a hide flag. The constructor connects color callbacks to an appearance
 * sub-view-model, creates the commands, builds the toolbar and starts loading the style's entries
 * into Items without waiting for them. The toolbar is rebuilt from scratch whenever the selection,
 * the items or test mode change, because the buttons it shows depend on that state. Test mode
 * previews the entries through the styles holder, and closing the window while it is on switches
 * it back off. Save turns the entries into strings and then either creates a new style or edits
 * the existing one through the styles service.
 */
using Welletec.Pilot.BimViewer.Controls.Dialogs;
using Welletec.Pilot.BimViewer.Controls.Themes;
using Welletec.Pilot.BimViewer.Controls.ToolbarItems;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Viewer.Versions.CompareDialog;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Welletec.Prism.Commands;
using ThemeIcons = Welletec.Pilot.Theme.Icons;

namespace Welletec.Pilot.BimViewer.Viewer.BimStyles
{
    /// <summary>
    /// Serves as the command source for its edit items and reports a dialog result through
    /// CloseView.
    /// </summary>
    public class BimStylesEditViewModel : PropertyChangedBase, IBimStylesEditViewModelCommandSource, IDialogResultProvider
    {
        private readonly IObjectsRepository _repository;
        private readonly IDialogService _dialogService;
        private readonly BimStylesService _bimStylesService;
        private readonly BimStyle _bimStyle;
        private readonly IBimStylesHolder _bimStylesHolder;

        private bool _isNew;
        private bool _canEditSetByDefault;
        private bool _isTesting;

        private DelegateCommand _saveChangesCommand;
        private DelegateCommand _closeCommand;
        private DelegateCommand _openSearchSet;
        private DelegateCommand _delete;
        private DelegateCommand _changeColorAll;
        private DelegateCommand _showAll;
        private DelegateCommand _hideAll;
        private DelegateCommand _testStyle;

        /// <summary>
        /// These three callbacks are handed to the appearance dialog so that it reads from and
        /// writes to whatever is selected when it runs.
        /// </summary>
        private readonly Func<ColorS> _getColor;
        private readonly Func<ColorS> _getDefaultColor;
        private readonly Action<ColorS> _setColor;

        private BimPureWindow _parentWindow;

        public ObservableCollection<IToolbarItem> ToolbarItems { get; } = new ObservableCollection<IToolbarItem>();

        private ObservableCollection<BimStylesEditItem> _items = new ObservableCollection<BimStylesEditItem>();

        /// <summary>
        /// This placeholder only lasts until BuildView copies in the style's own name.
        /// </summary>
        private string _name = Resources.NewStylesTitle;
        private bool _isSetByDefault;

        public BimStylesEditViewModel(BimPureWindow parent, IBimStylesHolder bimStylesHolder, BimStyle bimStyle, BimStylesService bimStylesService, IObjectsRepository repository, IDialogService dialogService, bool isNew)
        {
            _bimStyle = bimStyle;
            _dialogService = dialogService;
            _repository = repository;
            _isNew = isNew;
            _bimStylesService = bimStylesService;
            _bimStylesHolder = bimStylesHolder;
            _parentWindow = parent;

            // The color is shown only when exactly one item is selected; with zero or several
            // selected, the dialog starts from all channels set to 255.
            _getColor = () =>
            {
                return SelectedItems.Count() == 1 ? SelectedItems.First().Color : new ColorS(255, 255, 255, 255);
            };
            _getDefaultColor = () =>
            {
                return new ColorS(255,255,255, 255);
            };
            // Writes the chosen color to every selected item; when nothing is selected it changes
            // nothing.
            _setColor = (ColorS c) =>
            {
                foreach (var item in SelectedItems)
                {
                    item.Color = c;
                }
            };

            AppearanceViewModel = new EditCompareAppearanceDialogViewModel(_getColor, _getDefaultColor, _setColor);

            NotifyOfPropertyChange(nameof(AppearanceViewModel));

            // The commands must exist before InitToolbars binds them to buttons.
            InitCommands();
            InitToolbars();
            InitRights();
            // BuildView is async void, so the constructor returns before Items is filled and
            // entries appear as each lookup completes.
            BuildView(bimStyle);

            _parentWindow.Closed += DialogWindow_Closed;
        }

        /// <summary>
        /// Unsubscribes first so the handler runs once. If a preview is still active, TestStyle
        /// flips _isTesting back to false and restores the model; that call is not awaited.
        /// </summary>
        private void DialogWindow_Closed(object sender, EventArgs e)
        {
            _parentWindow.Closed -= DialogWindow_Closed;
            if (_isTesting)
                TestStyle();

            _parentWindow = null;
        }

        public EditCompareAppearanceDialogViewModel AppearanceViewModel { get; }

        public ObservableCollection<BimStylesEditItem> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                NotifyOfPropertyChange(nameof(Items));
            }
        }

        public bool IsSetByDefault
        {
            get { return _isSetByDefault; }
            set
            {
                _isSetByDefault = value;
                NotifyOfPropertyChange(nameof(IsSetByDefault));
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                NotifyOfPropertyChange(nameof(Name));
            }
        }

        public string OkButtonTitle => _isNew ? Resources.Create : Resources.Save;

        /// <summary>
        /// Null entries are skipped. The query is re-run on every enumeration, so loops that change
        /// Items or item state take a ToList snapshot first.
        /// </summary>
        public IEnumerable<BimStylesEditItem> SelectedItems => Items.Where(x => x != null && x.IsSelectedVM);

        public ICommand SaveChangesCommand => _saveChangesCommand;
        public ICommand CloseCommand => _closeCommand;
        public bool CanChangeByDefault => _canEditSetByDefault;

        /// <summary>
        /// Entries are fetched one at a time in StyleSettings order; each value holds the color as
        /// Item1 and the hide flag as Item2.
        /// </summary>
        private async void BuildView(BimStyle bimStyle)
        {
            Name = bimStyle.Name;
            IsSetByDefault = bimStyle.IsSetByDefault;

            foreach (var settingsElement in bimStyle.StyleSettings)
            {
                var searchSet = await _repository.GetObjectAsync(settingsElement.Key, _dialogService.Dispatcher);
                Items.Add(new BimStylesEditItem(this, _dialogService) {Name = searchSet.DisplayName, Color = settingsElement.Value.Item1, HideElements = settingsElement.Value.Item2, SearchSetId = settingsElement.Key});
            }
            NotifyOfPropertyChange(nameof(Name));
        }

        private void InitCommands()
        {
            _saveChangesCommand = new DelegateCommand(Save);
            _closeCommand = new DelegateCommand(Close);
            _openSearchSet = new DelegateCommand(AddItem);
            _delete = new DelegateCommand(RemoveItems, CanDelete);
            _changeColorAll = new DelegateCommand(EditAppearance, CanChangeColor);
            _showAll = new DelegateCommand(ShowAll, CanShowItems);
            _hideAll = new DelegateCommand(HideAll, CanChangeColor);
            _testStyle = new DelegateCommand(TestStyle, CanTestStyle);
        }

        /// <summary>
        /// Each call toggles the preview. The snapshot is taken after the flag flips. Turning it on
        /// hides all styles and then applies each entry with true; turning it off applies each
        /// entry with false and then shows all styles. The toolbar is then rebuilt so the on and
        /// off buttons swap.
        /// </summary>
        private async void TestStyle()
        {
            _isTesting = !_isTesting;

            var toTest = Items.Select(x => new KeyValuePair<Guid, (ColorS, bool)>(x.SearchSetId, (x.Color, x.HideElements))).ToList();

            if (_isTesting)
            {
                await _bimStylesHolder.HideAllStylesAsync();
                foreach (var pair in toTest)
                {
                    await _bimStylesHolder.ApplyStyleSettingAsync(pair, true);
                }
            }
            else
            {
                foreach (var pair in toTest)
                {
                    await _bimStylesHolder.ApplyStyleSettingAsync(pair, false);
                }
                await _bimStylesHolder.ShowAllStylesAsync();
            }

            InitToolbars();
        }

        private bool CanTestStyle()
        {
            return Items.Any();
        }

        private bool CanDelete()
        {
            return SelectedItems.Any();
        }

        /// <summary>
        /// This also gates hiding. With two items selected and one of them hidden, the result is
        /// false; with nothing selected, it is false.
        /// </summary>
        private bool CanChangeColor()
        {
            if (SelectedItems.Any())
            {
                return SelectedItems.All(x => !x.HideElements);
            }

            return false;
        }

        /// <summary>
        /// Returns true only when every selected item is hidden. The toolbar shows the matching
        /// button when any one item qualifies, but this check requires all of them.
        /// </summary>
        private bool CanShowItems()
        {
            if (SelectedItems.Any())
            {
                return SelectedItems.All(x => x.HideElements);
            }

            return false;
        }

        private void InitRights()
        {
            // The || short-circuits, so the style Id is read only for an existing style.
            _canEditSetByDefault = _isNew || _bimStylesService.HasRightsToEditStyle(_bimStyle.Id.Value);
        }

        private void ShowAll()
        {
            // Iterating a snapshot keeps the loop on a fixed set of items while they change.
            foreach (var item in SelectedItems.ToList())
            {
                item.HideElements = false;
            }
        }

        private void HideAll()
        {
            foreach (var item in SelectedItems.ToList())
            {
                item.HideElements = true;
            }
        }

        /// <summary>
        /// The Add and Delete buttons are always present. The show, hide and color buttons depend
        /// on the selection, and exactly one of the two test buttons follows the separator.
        /// </summary>
        private void InitToolbars()
        {
            ToolbarItems.Clear();

            var builder = new ToolbarBuilder(ToolbarItems);
            builder.AddButtonItem("tbiAdd")
                .WithHeader(Resources.Open)
                .WithIcon(ThemeIcons.Instance.PlusIcon)
                .WithCommand(_openSearchSet)
                .WithShowCaption(false);

            builder.AddButtonItem("tbiDelete")
                .WithHeader(Resources.ClearString)
                .WithIcon(ThemeIcons.Instance.MinusIcon)
                .WithCommand(_delete)
                .WithShowCaption(false);

            // The selection is captured once so both checks below see the same items. A mixed
            // selection gets the show, hide and color buttons together.
            var selected = SelectedItems.ToList();

            if (selected.Any(x => x.HideElements))
            {
                builder.AddButtonItem("tbiShowNodes")
                    .WithHeader(Resources.EnableObjectsTitle)
                    .WithIcon(Icons.Instance.Hide)
                    .WithCommand(_showAll)
                    .WithShowCaption(false);
            }

            if (selected.Any(x => !x.HideElements))
            {
                builder.AddButtonItem("tbiHideNodes")
                    .WithHeader(Resources.DisableObjectsTitle)
                    .WithIcon(Icons.Instance.VisibleObjectItemIcon)
                    .WithCommand(_hideAll)
                    .WithShowCaption(false);

                builder.AddButtonItem("tbiChangeColor")
                    .WithHeader(Resources.ChangeColor)
                    .WithIcon(Icons.Instance.StyleBucket)
                    .WithCommand(_changeColorAll)
                    .WithShowCaption(false);
            }

            builder.AddSeparator();

            if (_isTesting)
            {
                builder.AddButtonItem("tbiTestOff")
                    .WithHeader(Resources.DisableTestMode)
                    .WithIcon(Icons.Instance.StyleBrushNo)
                    .WithCommand(_testStyle)
                    .WithShowCaption(false);
            }
            else
            {
                builder.AddButtonItem("tbiTestOn")
                    .WithHeader(Resources.EnableTestMode)
                    .WithIcon(Icons.Instance.StyleBrushTest)
                    .WithCommand(_testStyle)
                    .WithShowCaption(false);
            }
        }

        private void Close()
        {
            CloseView(true);
        }

        /// <summary>
        /// New entries take BimStylesEditItem's default color and hide flag; only the id and
        /// display name are set here.
        /// </summary>
        public async void AddItem()
        {
            var newSearchSets = await _bimStyle.OpenSetAsync();
            foreach (var item in newSearchSets)
            {
                Items.Add(new BimStylesEditItem(this, _dialogService) {SearchSetId = item.Id, Name = item.DisplayName});
            }
        }

        public void RemoveItems()
        {
            // The ToList snapshot is required because removing from the ObservableCollection while
            // enumerating the lazy SelectedItems query would throw InvalidOperationException.
            foreach (var item in SelectedItems.ToList())
            {
                Items.Remove(item);
            }
        }

        /// <summary>
        /// On failure the message is shown and the dialog stays open with its edits; the view
        /// closes only after a successful save.
        /// </summary>
        public async void Save()
        {
            try
            {
                await EditStyleAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            CloseView(true);
        }

        /// <summary>
        /// Each entry becomes "A,R,G,B:Hide". For example, A=255, R=10, G=20, B=30 with the item
        /// hidden gives "255,10,20,30:True". A new style is created under the object fetched by
        /// ParentId, and _bimStyle is then updated from the result; an existing style is fetched by
        /// its Id and edited in place.
        /// </summary>
        private async Task EditStyleAsync()
        {
            if (_isNew)
            {
                var parent = await _repository.GetObjectAsync(_bimStyle.ParentId, _dialogService.Dispatcher);
                var newFolder = _bimStylesService.CreateStyle(parent, _bimStyle.Id.Value, Name, IsSetByDefault, Items.Select(x => (x.SearchSetId, $"{x.Color.A.ToString()},{x.Color.R.ToString()},{x.Color.G.ToString()},{x.Color.B.ToString()}:{x.HideElements}")).ToList());
                _bimStyle.Update(newFolder);
            }
            else
            {
                var style = await _repository.GetObjectAsync(_bimStyle.Id.Value, _dialogService.Dispatcher);
                _bimStylesService.EditStyle(Name, IsSetByDefault, Items.Select(x => (x.SearchSetId, $"{x.Color.A.ToString()},{x.Color.R.ToString()},{x.Color.G.ToString()},{x.Color.B.ToString()}:{x.HideElements}")).ToList(), style);
            }
        }

        /// <summary>
        /// Selection changes alter which buttons apply, so the toolbar is rebuilt.
        /// </summary>
        public void OnSelectionChanged()
        {
            InitToolbars();
        }

        /// <summary>
        /// The toolbar is rebuilt so it reflects the items' current state.
        /// </summary>
        public void InvalidateView()
        {
            InitToolbars();
        }

        /// <summary>
        /// The dialog works through the selection callbacks set up in the constructor, so its color
        /// changes go straight to the selected items.
        /// </summary>
        private void EditAppearance()
        {
            _dialogService.ShowEditCompareAppearanceDialog(AppearanceViewModel, Resources.StyleSettings);
        }
    }
}
