/*
 * Holds the editable state of the viewer options dialog. The constructor reads the current
 * DisplaySettings from the settings manager and copies its render options and measurement tool
 * settings into bindable properties. The view edits those properties, and SaveCommand rebuilds
 * both settings objects from them, has the manager apply and persist the result, then closes the
 * view with true. Display mode and the hide-edges-during-mouse-navigation flag depend on each
 * other: only Flat enables that checkbox, and checking it removes Edged from the offered display
 * modes. Unit and precision choices come from the full value lists of their enums.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Prism.Commands;

namespace Welletec.Pilot.BimViewer.Viewer.RenderView.Options
{
    internal class ViewerOptionsViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Source of the settings read during construction, and the target that both applies and
        /// persists them on save.
        /// </summary>
        private readonly IRenderSettingsManager _settingsManager;
        /// <summary>
        /// LoadOptions overwrites these initial values in the constructor. Only _selectedTabIndex
        /// keeps its initial value, and the checkbox enabled flag is recomputed from the loaded
        /// display mode.
        /// </summary>
        private bool _isEdlChecked;
        private bool _isAoChecked = true;
        private bool _isLightChecked = true;
        private bool _isMSAntiAliasingChecked = true;
        private bool _isAxesChecked = true;
        private bool _isCameraAnimationChecked;
        private bool _isTelemetry;
        private bool _isHiddenSOChecked;
        private bool _isHiddenSOWithMNChecked;
        private bool _isHiddenEdgesWithMNChecked;
        /// <summary>
        /// Derived state that is never stored. The SelectedDisplayMode setter makes it true only
        /// for Flat, so loading Transparent, for example, disables the checkbox.
        /// </summary>
        private bool _isHiddenEdgesWithMNCheckedCheckBoxEnabled = true;
        private bool _isShowViewCubeChecked = true;
        private bool _isViewCubeClickOrthogonal;
        private int _smallObjectSize = 10;
        private float _labelLineLength = 1000;
        private int _cloudPointsBudgetM = 30;
        private int _cloudPointsSize = 1;
        private DisplayMode _selectedDisplayMode;
        private ViewMode _selectedViewMode;
        private int _selectedTabIndex;

        private LengthMeasurementUnit _selectedLengthMeasurementUnit;
        private MeasurementToolsPrecision _selectedLengthPrecision;
        private SquareMeasurementUnit _selectedSquareMeasurementUnit;
        private MeasurementToolsPrecision _selectedSquarePrecision;
        private AngleMeasurementUnit _selectedAngleMeasurementUnit;
        private MeasurementToolsPrecision _selectedAnglePrecision;

        /// <summary>
        /// LoadOptions runs last, so every bound property already holds the stored settings before
        /// a view can read this instance.
        /// </summary>
        public ViewerOptionsViewModel(IRenderSettingsManager settingsManager)
        {
            _settingsManager = settingsManager;
            SaveCommand = new DelegateCommand(SaveOptions);
            LoadOptions();
        }

        /// <summary>
        /// Position of the dialog's tab. It is neither loaded nor saved, so each new instance
        /// starts on tab 0.
        /// </summary>
        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                _selectedTabIndex = value;
                NotifyOfPropertyChange(nameof(SelectedTabIndex));
            }
        }

        /// <summary>
        /// Runs SaveOptions, which applies the settings, persists them and closes the view.
        /// </summary>
        public ICommand SaveCommand { get; }

        public bool IsEdlChecked
        {
            get { return _isEdlChecked; }
            set
            {
                _isEdlChecked = value;
                NotifyOfPropertyChange(nameof(IsEdlChecked));
            }
        }
        public bool IsAoChecked
        {
            get { return _isAoChecked; }
            set
            {
                _isAoChecked = value;
                NotifyOfPropertyChange(nameof(IsAoChecked));
            }
        }
        public bool IsLightChecked
        {
            get { return _isLightChecked; }
            set
            {
                _isLightChecked = value;
                NotifyOfPropertyChange(nameof(IsLightChecked));
            }
        }
        public bool IsMSAntiAliasingChecked
        {
            get { return _isMSAntiAliasingChecked; }
            set
            {
                _isMSAntiAliasingChecked = value;
                NotifyOfPropertyChange(nameof(IsMSAntiAliasingChecked));
            }
        }
        public bool IsAxesChecked
        {
            get { return _isAxesChecked; }
            set
            {
                _isAxesChecked = value;
                NotifyOfPropertyChange(nameof(IsAxesChecked));
            }
        }
        public bool IsCameraAnimationChecked
        {
            get { return _isCameraAnimationChecked; }
            set
            {
                _isCameraAnimationChecked = value;
                NotifyOfPropertyChange(nameof(IsCameraAnimationChecked));
            }
        }
        public bool IsTelemetryShown
        {
            get { return _isTelemetry; }
            set
            {
                _isTelemetry = value;
                NotifyOfPropertyChange(nameof(IsTelemetryShown));
            }
        }
        public bool IsHiddenSOChecked
        {
            get { return _isHiddenSOChecked; }
            set
            {
                _isHiddenSOChecked = value;
                NotifyOfPropertyChange(nameof(IsHiddenSOChecked));
            }
        }

        public bool IsHiddenSOWithMNChecked
        {
            get { return _isHiddenSOWithMNChecked; }
            set
            {
                _isHiddenSOWithMNChecked = value;
                NotifyOfPropertyChange(nameof(IsHiddenSOWithMNChecked));
            }
        }

        /// <summary>
        /// Also announces DisplayModes, because that list is built from this flag and the view only
        /// rebuilds its choices when told to.
        /// </summary>
        public bool IsHiddenEdgesWithMNChecked
        {
            get { return _isHiddenEdgesWithMNChecked; }
            set
            {
                _isHiddenEdgesWithMNChecked = value;
                NotifyOfPropertyChange(nameof(IsHiddenEdgesWithMNChecked));
                NotifyOfPropertyChange(nameof(DisplayModes));
            }
        }

        /// <summary>
        /// Within this class, only the SelectedDisplayMode setter writes this flag, and it is true
        /// exactly when Flat is selected.
        /// </summary>
        public bool IsHiddenEdgesWithMNCheckedCheckBoxEnabled
        {
            get { return _isHiddenEdgesWithMNCheckedCheckBoxEnabled; }
            set
            {
                _isHiddenEdgesWithMNCheckedCheckBoxEnabled = value;
                NotifyOfPropertyChange(nameof(IsHiddenEdgesWithMNCheckedCheckBoxEnabled));
            }
        }

        public bool IsShowViewCubeChecked
        {
            get { return _isShowViewCubeChecked; }
            set
            {
                _isShowViewCubeChecked = value;
                NotifyOfPropertyChange(nameof(IsShowViewCubeChecked));
            }
        }

        public bool IsViewCubeClickOrthogonal
        {
            get { return _isViewCubeClickOrthogonal; }
            set
            {
                _isViewCubeClickOrthogonal = value;
                NotifyOfPropertyChange(nameof(IsViewCubeClickOrthogonal));
            }
        }

        public int SmallObjectsSize
        {
            get { return _smallObjectSize; }
            set
            {
                _smallObjectSize = value;
                NotifyOfPropertyChange(nameof(SmallObjectsSize));
            }
        }

        public float LabelLineLength
        {
            get { return _labelLineLength; }
            set { _labelLineLength = value; NotifyOfPropertyChange(nameof(LabelLineLength)); }
        }

        public int CloudPointsBudgetMValue
        {
            get { return _cloudPointsBudgetM; }
            set
            {
                _cloudPointsBudgetM = value;
                NotifyOfPropertyChange(nameof(CloudPointsBudgetMValue));
            }
        }

        public int CloudPointsSizeValue
        {
            get { return _cloudPointsSize; }
            set
            {
                _cloudPointsSize = value;
                NotifyOfPropertyChange(nameof(CloudPointsSizeValue));
            }
        }

        /// <summary>
        /// Recomputes the enabled state of the hide-edges checkbox before announcing the new mode,
        /// so switching from Flat to Edged disables it in the same step. The checkbox's checked
        /// value is left unchanged.
        /// </summary>
        public DisplayMode SelectedDisplayMode
        {
            get { return _selectedDisplayMode; }
            set
            {
                _selectedDisplayMode = value;
                IsHiddenEdgesWithMNCheckedCheckBoxEnabled = _selectedDisplayMode == DisplayMode.Flat;
                NotifyOfPropertyChange(nameof(SelectedDisplayMode));
            }
        }

        /// <summary>
        /// Builds a new list on every read. With hide-edges-during-navigation off, the list is
        /// Flat, Transparent and Edged; with it on, it is only Flat and Transparent. Because a new
        /// collection is returned each time, the view picks up a change only when it reads the
        /// property again, which the notification in IsHiddenEdgesWithMNChecked triggers.
        /// </summary>
        public ObservableCollection<DisplayMode> DisplayModes
        {
            get
            {
                var modes = !IsHiddenEdgesWithMNChecked
                    ? new List<DisplayMode> { DisplayMode.Flat, DisplayMode.Transparent, DisplayMode.Edged, }
                    : new List<DisplayMode> { DisplayMode.Flat, DisplayMode.Transparent, };

                return new ObservableCollection<DisplayMode>(modes);
            }
        }

        /// <summary>
        /// Fixed choices for the view mode selector, held in one static array shared by all
        /// instances. SelectedViewMode is not checked against this array.
        /// </summary>
        public static ViewMode[] ViewModes = { ViewMode.LightWeight3D, ViewMode.Pseudo3D };
        public ViewMode SelectedViewMode
        {
            get { return _selectedViewMode; }
            set
            {
                _selectedViewMode = value;
                NotifyOfPropertyChange(nameof(SelectedViewMode));
            }
        }
        /// <summary>
        /// Each of these four properties builds, on every read, a new collection of every value its
        /// enum declares, ordered by underlying value.
        /// </summary>
        public ObservableCollection<MeasurementToolsPrecision> Precisions =>
            new ObservableCollection<MeasurementToolsPrecision>(System.Enum.GetValues(typeof(MeasurementToolsPrecision)).OfType<MeasurementToolsPrecision>());
        public ObservableCollection<LengthMeasurementUnit> LengthMeasurementUnits =>
            new ObservableCollection<LengthMeasurementUnit>(System.Enum.GetValues(typeof(LengthMeasurementUnit)).OfType<LengthMeasurementUnit>());
        public ObservableCollection<SquareMeasurementUnit> SquareMeasurementUnits =>
            new ObservableCollection<SquareMeasurementUnit>(System.Enum.GetValues(typeof(SquareMeasurementUnit)).OfType<SquareMeasurementUnit>());
        public ObservableCollection<AngleMeasurementUnit> AngleMeasurementUnits =>
            new ObservableCollection<AngleMeasurementUnit>(System.Enum.GetValues(typeof(AngleMeasurementUnit)).OfType<AngleMeasurementUnit>());

        /// <summary>
        /// These six setters raise no change notification. LoadOptions fills them during
        /// construction, so a view bound afterwards still reads the stored units and precisions.
        /// </summary>
        public LengthMeasurementUnit SelectedLengthMeasurementUnit
        {
            get { return _selectedLengthMeasurementUnit; }
            set { _selectedLengthMeasurementUnit = value; }
        }
        public MeasurementToolsPrecision SelectedLengthPrecision
        {
            get { return _selectedLengthPrecision; }
            set { _selectedLengthPrecision = value; }
        }
        public SquareMeasurementUnit SelectedSquareMeasurementUnit
        {
            get { return _selectedSquareMeasurementUnit; }
            set { _selectedSquareMeasurementUnit = value; }
        }
        public MeasurementToolsPrecision SelectedSquarePrecision
        {
            get { return _selectedSquarePrecision; }
            set { _selectedSquarePrecision = value; }
        }
        public AngleMeasurementUnit SelectedAngleMeasurementUnit
        {
            get { return _selectedAngleMeasurementUnit; }
            set { _selectedAngleMeasurementUnit = value; }
        }
        public MeasurementToolsPrecision SelectedAnglePrecision
        {
            get { return _selectedAnglePrecision; }
            set { _selectedAnglePrecision = value; }
        }

        /// <summary>
        /// Builds new RenderOptions and MeasurementToolsSettings from the current properties and
        /// leaves the object returned by GetSettings unmodified. The tab index and the checkbox
        /// enabled flag are not included.
        /// </summary>
        private void SaveOptions()
        {
            var renderOptions = new RenderOptions
            {
                EyeDomeLighting = IsEdlChecked,
                AmbientOcclusion = IsAoChecked,
                Light = IsLightChecked,
                MultisampleAntiAliasing = IsMSAntiAliasingChecked,
                DisplayMode = SelectedDisplayMode,
                ViewMode = SelectedViewMode,
                Axes = IsAxesChecked,
                CameraAnimation = IsCameraAnimationChecked,
                HiddenSmallObjects = IsHiddenSOChecked,
                HiddenSmallObjectsWithMouseNavigation = IsHiddenSOWithMNChecked,
                HiddenEdgesWithMouseNavigation = IsHiddenEdgesWithMNChecked,
                ShowViewCube = IsShowViewCubeChecked,
                ViewCubeOrthogonal = IsViewCubeClickOrthogonal,
                SmallObjectSize = SmallObjectsSize,
                LabelLineLenght = LabelLineLength,
                CloudPointsBudgetM = CloudPointsBudgetMValue,
                CloudPointsSize = CloudPointsSizeValue,
                Telemetry = IsTelemetryShown,
            };
            // Each unit and its precision are copied exactly as selected; nothing here ties a
            // precision to a unit.
            var measurementToolsSettings = new MeasurementToolsSettings
            {
                LengthUnit = SelectedLengthMeasurementUnit,
                LengthPrecision = SelectedLengthPrecision,
                SquareUnit = SelectedSquareMeasurementUnit,
                SquarePrecision = SelectedSquarePrecision,
                AngleUnit = SelectedAngleMeasurementUnit,
                AnglePrecision = SelectedAnglePrecision,
            };
            // Both parts travel in one DisplaySettings, so the same object is both applied and
            // serialized.
            var settings = new DisplaySettings(renderOptions, measurementToolsSettings);

            // Applying comes before persisting. If ApplySettings throws, SerializeSettings and
            // CloseView are skipped and the dialog stays open.
            _settingsManager.ApplySettings(settings);
            _settingsManager.SerializeSettings(settings);

            CloseView(true);
        }
        /// <summary>
        /// Goes through the property setters rather than the fields, so change notifications and
        /// the derived checkbox state behave the same as for user edits.
        /// </summary>
        private void LoadOptions()
        {
            var settings = _settingsManager.GetSettings();
            var renderOptions = settings.RenderOptions;

            IsEdlChecked = renderOptions.EyeDomeLighting;
            IsAoChecked = renderOptions.AmbientOcclusion;
            IsLightChecked = renderOptions.Light;
            IsMSAntiAliasingChecked = renderOptions.MultisampleAntiAliasing;
            // Set before the hide-edges flag, so the checkbox enabled state comes from the loaded
            // mode; the IsHiddenEdgesWithMNChecked assignment below then refreshes DisplayModes.
            SelectedDisplayMode = renderOptions.DisplayMode;
            SelectedViewMode = renderOptions.ViewMode;
            IsAxesChecked = renderOptions.Axes;
            IsCameraAnimationChecked = renderOptions.CameraAnimation;
            IsHiddenSOChecked = renderOptions.HiddenSmallObjects;
            IsHiddenSOWithMNChecked = renderOptions.HiddenSmallObjectsWithMouseNavigation;
            IsHiddenEdgesWithMNChecked = renderOptions.HiddenEdgesWithMouseNavigation;
            IsShowViewCubeChecked = renderOptions.ShowViewCube;
            IsViewCubeClickOrthogonal = renderOptions.ViewCubeOrthogonal;
            SmallObjectsSize = renderOptions.SmallObjectSize;
            LabelLineLength = renderOptions.LabelLineLenght;
            CloudPointsBudgetMValue = renderOptions.CloudPointsBudgetM;
            CloudPointsSizeValue = renderOptions.CloudPointsSize;
            IsTelemetryShown = renderOptions.Telemetry;

            var measurementSettings = settings.MeasurementToolsSettings;
            SelectedLengthMeasurementUnit = measurementSettings.LengthUnit;
            SelectedLengthPrecision = measurementSettings.LengthPrecision;
            SelectedSquareMeasurementUnit = measurementSettings.SquareUnit;
            SelectedSquarePrecision = measurementSettings.SquarePrecision;
            SelectedAngleMeasurementUnit = measurementSettings.AngleUnit;
            SelectedAnglePrecision = measurementSettings.AnglePrecision;
        }
    }
}
