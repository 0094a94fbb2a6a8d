/*
 * Backs the popup that edits point cloud coloring: the color source (point color, intensity
 * gradient or altitude gradient), the palette, and the min/max range of the active gradient. Each
 * change is pushed into the scene through an UpdateScene scope. Two ScalarColorSettings objects
 * mirror the intensity and altitude ranges and are synced both ways: property setters write into
 * them under the _syncingSettings flag, and their Changed events write back into the fields unless
 * that flag is set. Altitude fields hold millimeters and are shown in the display length unit from
 * the viewer settings, which is re-read when display settings change. The altitude range resets to
 * the point cloud bounds whenever those change, and Hide(true) removes the view-model
 * subscriptions.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Viewer.RenderView;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Prism.Commands;

namespace Welletec.Pilot.BimViewer.Controls.AirspaceOverlay
{
    internal class PointCloudColorSourcePopup : AirspaceOverlayPopupBase
    {
        /// <summary>
        /// Both palette indices index into this table, which has the same order as PaletteOptions,
        /// so one index selects both the ramp and the option's Id.
        /// </summary>
        private static readonly ColorRamp[] Palettes =
        {
            ColorRamp.Viridis,
            ColorRamp.Turbo,
            ColorRamp.Inferno,
            ColorRamp.Grayscale,
            ColorRamp.BlueGreenYellowRed,
            ColorRamp.BlueWhiteRed
        };

        /// <summary>
        /// The intensity range starts at the full 0–255 domain set on the settings in the
        /// constructor.
        /// </summary>
        private int _minIntensity;
        private int _maxIntensity = 255;
        /// <summary>
        /// Altitude fields are in millimeters. The _dataMinAltitude/_dataMaxAltitude pair holds the
        /// point cloud bounds, and _minAltitude/_maxAltitude the chosen range. The 0–1000 defaults
        /// remain only while no bounding box is available.
        /// </summary>
        private int _minAltitude;
        private int _maxAltitude = 1000;
        private int _dataMinAltitude;
        private int _dataMaxAltitude = 1000;
        private PointCloudColorSource _type = PointCloudColorSource.PointColor;
        private LengthMeasurementUnit _altitudeUnit = LengthMeasurementUnit.Meter;
        private readonly RenderViewerViewModel _renderViewerViewModel;
        private readonly ScalarColorSettings _intensitySettings = new ScalarColorSettings();
        private readonly ScalarColorSettings _altitudeSettings = new ScalarColorSettings();
        /// <summary>
        /// True while code writes into either settings object, so their Changed handlers do not
        /// feed the value straight back.
        /// </summary>
        private bool _syncingSettings;
        /// <summary>
        /// Each gradient keeps its own palette; the point-color source reads and writes the
        /// intensity index.
        /// </summary>
        private int _intensityPaletteIndex;
        private int _altitudePaletteIndex = 1;
        private bool _isPaletteOpen;

        public PaletteOption[] PaletteOptions { get; } =
        {
            new PaletteOption("Viridis", "Viridis", ColorRamp.Viridis),
            new PaletteOption("Turbo", "Turbo", ColorRamp.Turbo),
            new PaletteOption("Inferno", "Inferno", ColorRamp.Inferno),
            new PaletteOption("Grayscale", Resources.PointCloudPaletteGrayscale, ColorRamp.Grayscale),
            new PaletteOption("BlueGreenYellowRed", "Blue → Green → Yellow → Red", ColorRamp.BlueGreenYellowRed),
            new PaletteOption("BlueWhiteRed", "Blue → White → Red", ColorRamp.BlueWhiteRed),
        };

        public PointCloudColorSourcePopup(RenderViewerViewModel renderViewerViewModel)
        {
            // Palette indices come from the view model, clamped to the table. The Changed handlers
            // are attached last, so the initial domain, range and ramp writes trigger neither
            // write-back nor scene updates.
            _renderViewerViewModel = renderViewerViewModel;
            _intensityPaletteIndex = ClampPaletteIndex(renderViewerViewModel.GetPointCloudPaletteIndex(false));
            _altitudePaletteIndex = ClampPaletteIndex(renderViewerViewModel.GetPointCloudPaletteIndex(true));
            // Stores the clicked element before opening, so the palette list is placed at it; the
            // property has a private setter and is notified by hand.
            OpenPaletteCommand = new DelegateCommand<UIElement>(target =>
            {
                PalettePlacementTarget = target;
                NotifyOfPropertyChange(nameof(PalettePlacementTarget));
                IsPaletteOpen = true;
            });
            _altitudeUnit = GetDisplayLengthUnit();
            _renderViewerViewModel.DisplaySettingsChanged += DisplaySettingsChanged;
            _renderViewerViewModel.PointCloudBoundsChanged += PointCloudBoundsChanged;
            ResetAltitudeRange();
            _intensitySettings.SetDomain(0, 255, false);
            _intensitySettings.SetCurrentValue(ScalarColorSettings.MinimumProperty, (double)_minIntensity);
            _intensitySettings.SetCurrentValue(ScalarColorSettings.MaximumProperty, (double)_maxIntensity);
            _intensitySettings.SetCurrentValue(ScalarColorSettings.RampProperty, Palettes[_intensityPaletteIndex]);
            _altitudeSettings.SetCurrentValue(ScalarColorSettings.RampProperty, Palettes[_altitudePaletteIndex]);
            _intensitySettings.Changed += IntensitySettingsChanged;
            _altitudeSettings.Changed += AltitudeSettingsChanged;
        }

        /// <summary>
        /// For example, -1 gives 0 and 9 gives 5.
        /// </summary>
        private static int ClampPaletteIndex(int index) => Math.Max(0, Math.Min(Palettes.Length - 1, index));

        public ScalarColorSettings IntensitySettings => _intensitySettings;
        public ScalarColorSettings AltitudeSettings => _altitudeSettings;

        public string Title
        {
            // Empty for the point-color source, which shows no bar.
            get
            {
                if (ShowIntensityBar)
                    return Resources.PointCloudIntensityRange;
                if (ShowAltitudeBar)
                    return Resources.PointCloudAltitudeRange;
                return string.Empty;
            }
        }

        public string AltitudeUnitText => Converters.MeasurementUnitsConverters.LengthMeasurementUnitToRepresentationString
            .ToShortLengthMeasurementUnitRepresentationString(_altitudeUnit);
        
        public bool IsPaletteOpen
        {
            get => _isPaletteOpen;
            set
            {
                _isPaletteOpen = value;
                NotifyOfPropertyChange(nameof(IsPaletteOpen));
            }
        }

        public UIElement PalettePlacementTarget { get; private set; }

        public ICommand OpenPaletteCommand { get; }

        public string PaletteSelectorLabel => Resources.PointCloudChoosePalette;

        /// <summary>
        /// Reads and writes the altitude palette while the altitude gradient is selected, otherwise
        /// the intensity one. Out-of-range or unchanged values are ignored. A new value is stored
        /// locally and in the view model, copied into the matching settings' ramp under the sync
        /// flag so the range handlers stay quiet, then applied to the scene.
        /// </summary>
        public int SelectedPaletteIndex
        {
            get => ShowAltitudeBar ? _altitudePaletteIndex : _intensityPaletteIndex;
            set
            {
                if (value < 0 || value >= Palettes.Length || value == SelectedPaletteIndex)
                    return;
                if (ShowAltitudeBar)
                    _altitudePaletteIndex = value;
                else
                    _intensityPaletteIndex = value;
                _renderViewerViewModel.SetPointCloudPaletteIndex(ShowAltitudeBar, value);
                _syncingSettings = true;
                try
                {
                    (ShowAltitudeBar ? _altitudeSettings : _intensitySettings)
                        .SetCurrentValue(ScalarColorSettings.RampProperty, Palettes[value]);
                }
                finally
                {
                    _syncingSettings = false;
                }
                ApplyPalette();
                NotifyOfPropertyChange(nameof(SelectedPaletteIndex));
                NotifyOfPropertyChange(nameof(SelectedPaletteKey));
            }
        }

        /// <summary>
        /// Relies on PaletteOptions having the same order as Palettes.
        /// </summary>
        public string SelectedPaletteKey => PaletteOptions[SelectedPaletteIndex].Id;
        
        /// <summary>
        /// Does nothing for the point-color source; otherwise sends the selected ramp's colors
        /// inside an UpdateScene scope.
        /// </summary>
        private void ApplyPalette()
        {
            if (!ShouldShowPopup)
                return;
            using (var update = _renderViewerViewModel.UpdateScene(true))
                update.SetPointCloudPalette(Palettes[SelectedPaletteIndex].GetColors());
        }

        /// <summary>
        /// Not clamped here; the value goes to the settings object and then to the scene as given.
        /// </summary>
        public int MinIntensity
        {
            get => _minIntensity;
            set
            {
                _minIntensity = value;
                SetIntensitySetting(ScalarColorSettings.MinimumProperty, value);
                ApplyIntensityRange();
                NotifyOfPropertyChange(nameof(MinIntensity));
            }
        }

        public int MaxIntensity
        {
            get => _maxIntensity;
            set
            {
                _maxIntensity = value;
                SetIntensitySetting(ScalarColorSettings.MaximumProperty, value);
                ApplyIntensityRange();
                NotifyOfPropertyChange(nameof(MaxIntensity));
            }
        }

        /// <summary>
        /// Shown in the current unit but stored in millimeters. The settings receive the
        /// round-tripped value, after an int truncation in each conversion, so they show what is
        /// actually stored.
        /// </summary>
        public int MinAltitude
        {
            get => ToDisplayValue(_minAltitude, _altitudeUnit);
            set
            {
                _minAltitude = FromDisplayValue(value, _altitudeUnit);
                SetAltitudeSetting(ScalarColorSettings.MinimumProperty, ToDisplayValue(_minAltitude, _altitudeUnit));
                ApplyAltitudeRange();
                NotifyOfPropertyChange(nameof(MinAltitude));
            }
        }

        public int MaxAltitude
        {
            get => ToDisplayValue(_maxAltitude, _altitudeUnit);
            set
            {
                _maxAltitude = FromDisplayValue(value, _altitudeUnit);
                SetAltitudeSetting(ScalarColorSettings.MaximumProperty, ToDisplayValue(_maxAltitude, _altitudeUnit));
                ApplyAltitudeRange();
                NotifyOfPropertyChange(nameof(MaxAltitude));
            }
        }

        /// <summary>
        /// Order matters: _type is set first because ShowAltitudeBar, SelectedPaletteIndex and
        /// ApplySelectedPaletteToSettings all read it. The new source's own palette is sent to the
        /// scene, then its range. Switching to the point-color source sends neither.
        /// </summary>
        public PointCloudColorSource CloudColorSource
        {
            get => _type;
            set
            {
                if (_type == value)
                    return;

                IsPaletteOpen = false;
                _type = value;
                ApplySelectedPaletteToSettings();
                ApplyPalette();
                NotifyOfPropertyChange(nameof(SelectedPaletteIndex));
                NotifyOfPropertyChange(nameof(SelectedPaletteKey));
                if (ShowIntensityBar)
                    ApplyIntensityRange();
                if (_type == PointCloudColorSource.AltitudeGradient)
                    ApplyAltitudeRange();
                NotifyOfPropertyChange(nameof(CloudColorSource));
                NotifyOfPropertyChange(nameof(ShowIntensityBar));
                NotifyOfPropertyChange(nameof(ShowAltitudeBar));
                NotifyOfPropertyChange(nameof(Title));
            }
        }

        public bool ShowIntensityBar => CloudColorSource == PointCloudColorSource.IntensityGradient;

        public bool ShowAltitudeBar => CloudColorSource == PointCloudColorSource.AltitudeGradient;

        public bool ShouldShowPopup => ShowIntensityBar || ShowAltitudeBar;

        /// <summary>
        /// Makes the selected source's settings show the palette that source stores; the write is
        /// skipped when the same ramp object is already set.
        /// </summary>
        private void ApplySelectedPaletteToSettings()
        {
            var settings = ShowAltitudeBar ? _altitudeSettings : _intensitySettings;
            var ramp = Palettes[SelectedPaletteIndex];
            if (!ReferenceEquals(settings.Ramp, ramp))
                settings.SetCurrentValue(ScalarColorSettings.RampProperty, ramp);
        }

        /// <summary>
        /// The palette list closes on every hide; isDisposing only controls removing the view-model
        /// event handlers.
        /// </summary>
        public override void Hide(bool isDisposing)
        {
            IsPaletteOpen = false;
            if (isDisposing)
            {
                _renderViewerViewModel.DisplaySettingsChanged -= DisplaySettingsChanged;
                _renderViewerViewModel.PointCloudBoundsChanged -= PointCloudBoundsChanged;
            }

            base.Hide(isDisposing);
        }

        /// <summary>
        /// Handles range edits made on the settings object itself. Values are rounded to whole
        /// numbers, so 12.6 becomes 13, and then sent to the scene.
        /// </summary>
        private void IntensitySettingsChanged(object sender, EventArgs e)
        {
            if (_syncingSettings)
                return;
            _minIntensity = (int)Math.Round(_intensitySettings.Minimum);
            _maxIntensity = (int)Math.Round(_intensitySettings.Maximum);
            ApplyIntensityRange();
            NotifyOfPropertyChange(nameof(MinIntensity));
            NotifyOfPropertyChange(nameof(MaxIntensity));
        }

        /// <summary>
        /// Settings values are in the display unit and are converted back to millimeters before
        /// being stored and sent.
        /// </summary>
        private void AltitudeSettingsChanged(object sender, EventArgs e)
        {
            if (_syncingSettings)
                return;
            _minAltitude = FromDisplayValue((int)Math.Round(_altitudeSettings.Minimum), _altitudeUnit);
            _maxAltitude = FromDisplayValue((int)Math.Round(_altitudeSettings.Maximum), _altitudeUnit);
            ApplyAltitudeRange();
            NotifyOfPropertyChange(nameof(MinAltitude));
            NotifyOfPropertyChange(nameof(MaxAltitude));
        }

        /// <summary>
        /// Returns at once if a sync is already running. Otherwise the flag is set around the
        /// write, so IntensitySettingsChanged ignores the change it causes.
        /// </summary>
        private void SetIntensitySetting(DependencyProperty property, double value)
        {
            if (_syncingSettings)
                return;
            _syncingSettings = true;
            try
            {
                _intensitySettings.SetCurrentValue(property, value);
            }
            finally
            {
                _syncingSettings = false;
            }
        }

        private void SetAltitudeSetting(DependencyProperty property, double value)
        {
            if (_syncingSettings)
                return;
            _syncingSettings = true;
            try
            {
                _altitudeSettings.SetCurrentValue(property, value);
            }
            finally
            {
                _syncingSettings = false;
            }
        }

        /// <summary>
        /// Only a change of length unit matters. The stored millimeters stay the same; the domain
        /// and range are rewritten in the new unit and re-notified. The scene is not updated
        /// because its range is in millimeters.
        /// </summary>
        private void DisplaySettingsChanged(object sender, EventArgs e)
        {
            var unit = GetDisplayLengthUnit();
            if (_altitudeUnit == unit)
                return;
            _altitudeUnit = unit;
            UpdateAltitudeSettings();
            NotifyOfPropertyChange(nameof(MinAltitude));
            NotifyOfPropertyChange(nameof(MaxAltitude));
            NotifyOfPropertyChange(nameof(AltitudeUnitText));
        }

        /// <summary>
        /// Any bounds change discards the chosen altitude range in favor of the full data range;
        /// the scene receives it only while the altitude bar is shown.
        /// </summary>
        private void PointCloudBoundsChanged(object sender, EventArgs e)
        {
            ResetAltitudeRange();
            if (ShowAltitudeBar)
                ApplyAltitudeRange();
        }

        /// <summary>
        /// Without a bounding box the previous values stay. Bounds are widened to whole numbers, so
        /// Z from -12.3 to 45.2 gives -13 and 46.
        /// </summary>
        private void ResetAltitudeRange()
        {
            var bbox = _renderViewerViewModel.GetObjectsBBox(false, true);
            if (bbox == null)
                return;
            _dataMinAltitude = (int)Math.Floor(bbox.MinPoint.Z);
            _dataMaxAltitude = (int)Math.Ceiling(bbox.MaxPoint.Z);
            _minAltitude = _dataMinAltitude;
            _maxAltitude = _dataMaxAltitude;
            UpdateAltitudeSettings();
            NotifyOfPropertyChange(nameof(MinAltitude));
            NotifyOfPropertyChange(nameof(MaxAltitude));
        }

        /// <summary>
        /// The domain ends are swapped if conversion leaves them reversed. All three writes run
        /// under the sync flag, so AltitudeSettingsChanged does not convert them back.
        /// </summary>
        private void UpdateAltitudeSettings()
        {
            var domainMin = ToDisplayValue(_dataMinAltitude, _altitudeUnit);
            var domainMax = ToDisplayValue(_dataMaxAltitude, _altitudeUnit);
            if (domainMax < domainMin)
            {
                var tmp = domainMin;
                domainMin = domainMax;
                domainMax = tmp;
            }

            _syncingSettings = true;
            try
            {
                _altitudeSettings.SetDomain(domainMin, domainMax, false);
                _altitudeSettings.SetCurrentValue(ScalarColorSettings.MinimumProperty,
                    (double)ToDisplayValue(_minAltitude, _altitudeUnit));
                _altitudeSettings.SetCurrentValue(ScalarColorSettings.MaximumProperty,
                    (double)ToDisplayValue(_maxAltitude, _altitudeUnit));
            }
            finally
            {
                _syncingSettings = false;
            }
        }

        private void ApplyIntensityRange()
        {
            using (var updateScene = _renderViewerViewModel.UpdateScene(true))
                updateScene.SetPointCloudIntensityRange(_minIntensity, _maxIntensity);
        }

        private void ApplyAltitudeRange()
        {
            // Sends millimeter values, not display values.
            using (var updateScene = _renderViewerViewModel.UpdateScene(true))
                updateScene.SetPointCloudAltitudeRange(_minAltitude, _maxAltitude, false);
        }

        private LengthMeasurementUnit GetDisplayLengthUnit()
        {
            // Falls back to meters when the viewer has no settings.
            var settings = _renderViewerViewModel.GetSettings();
            return settings?.MeasurementToolsSettings.LengthUnit ?? LengthMeasurementUnit.Meter;
        }

        /// <summary>
        /// Converts millimeters to the given unit and truncates to int; FromDisplayValue does the
        /// reverse.
        /// </summary>
        private int ToDisplayValue(int value, LengthMeasurementUnit unit)
            => (int)BimUtils.Tools.MeasurementUnitsConverter.ConvertMeasurementUnitsWithPrecision(value,
                LengthMeasurementUnit.Millimeter, unit, MeasurementToolsPrecision.One);

        private int FromDisplayValue(int value, LengthMeasurementUnit unit)
            => (int)BimUtils.Tools.MeasurementUnitsConverter.ConvertMeasurementUnitsWithPrecision(value, unit,
                LengthMeasurementUnit.Millimeter, MeasurementToolsPrecision.One);
    }
}
