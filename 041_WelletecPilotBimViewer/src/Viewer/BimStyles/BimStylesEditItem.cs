/*
 * A view model for one search-set row in the style editor, holding its id, name, color, hide flag
 * and selection state. Changes to the selection and to the hide flag are reported to the command
 * source, so the owning editor can react. The appearance dialog's view model reads and writes
 * Color through delegates, so edits made in the dialog land on this item.
 */
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.Common;
using Welletec.Prism.Commands;
using System;
using System.Windows;
using Welletec.Pilot.BimViewer.Viewer.Versions;
using Welletec.Pilot.BimViewer.Viewer.Versions.CompareDialog;

namespace Welletec.Pilot.BimViewer.Viewer.BimStyles
{
    public class BimStylesEditItem : PropertyChangedBase
    {
        private readonly IDialogService _dialogService;
        private readonly IBimStylesEditViewModelCommandSource _commandSource;
        private bool _isSelectedVm;
        private Guid _searchSetId = Guid.Empty;
        private string _name = string.Empty;
        private bool _hideElements;
        private ColorS _color = new ColorS(255, 255, 255, 255);
        
        private readonly Func<ColorS> _getColor;
        private readonly Func<ColorS> _getDefaultColor;
        private readonly Action<ColorS> _setColor;
        
        public BimStylesEditItem(IBimStylesEditViewModelCommandSource commandSource, IDialogService dialogService)
        {
            _dialogService = dialogService;
            _commandSource = commandSource;
            
            EditAppearanceCommand = new DelegateCommand<EditCompareAppearanceDialogViewModel>(EditCompareAppearance);

            // Both getters return the current Color, so the dialog's default color is the same as
            // the color being edited.
            _getColor = () => Color;

            _getDefaultColor = () => Color;

            // Color's setter already raises the notification, so the setter raises it twice for
            // one dialog change.
            _setColor = (c) =>
            {
                Color = c;
                NotifyOfPropertyChange("Color");
            };

            AppearanceViewModel = new EditCompareAppearanceDialogViewModel(_getColor, _getDefaultColor, _setColor);
            NotifyOfPropertyChange("AppearanceViewModel");
        }
        
        public EditCompareAppearanceDialogViewModel AppearanceViewModel { get; }

        public DelegateCommand<EditCompareAppearanceDialogViewModel> EditAppearanceCommand { get; private set; }

        /// <summary>
        /// The command source is told before the property notification is raised.
        /// </summary>
        public bool IsSelectedVM
        {
            get => _isSelectedVm;
            set
            {
                _isSelectedVm = value;
                _commandSource.OnSelectionChanged();
                NotifyOfPropertyChange("IsSelectedVM");
            }
        }

        public Guid SearchSetId
        {
            get => _searchSetId;
            set
            {
                _searchSetId = value;
                NotifyOfPropertyChange("SearchSetId");
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                NotifyOfPropertyChange("Name");
            }
        }

        /// <summary>
        /// The setter asks the command source to redraw the view on every assignment, even when the
        /// value is unchanged.
        /// </summary>
        public bool HideElements
        {
            get => _hideElements;
            set
            {
                _hideElements = value;
                _commandSource.InvalidateView();
                NotifyOfPropertyChange("HideElements");
            }
        }

        public ColorS Color
        {
            get => _color;
            set
            {
                _color = value;
                NotifyOfPropertyChange("Color");
            }
        }

        /// <summary>
        /// Opens the dialog with whatever view model the command passes, which need not be
        /// AppearanceViewModel.
        /// </summary>
        private void EditCompareAppearance(EditCompareAppearanceDialogViewModel viewModel)
        {
            _dialogService.ShowEditCompareAppearanceDialog(viewModel, Properties.Resources.StyleSettings);
        }
    }
}
