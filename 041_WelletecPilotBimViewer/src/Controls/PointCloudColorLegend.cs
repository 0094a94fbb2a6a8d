/*
 * A WPF templated control that shows a color legend for a ScalarColorSettings object and lets the
 * user edit its minimum and maximum in two text boxes. Every option property, every inherited
 * visual property listed in OnPropertyChanged, and every Changed event of the settings (subscribed
 * only while loaded) funnels into Refresh. Refresh updates the read-only state, the editor text
 * and the template's scale, then posts one coalesced MappingChanged at Render priority. Editors
 * commit on Enter or focus loss and revert on Escape. A valid commit writes back through
 * SetCurrentValue and raises RangeChangeCompleted when the value actually changed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Welletec.Pilot.BimViewer.Controls
{
    /// <summary>Color legend for scalar point-cloud coloring with direct range editing.</summary>
    [TemplatePart(Name = "PART_Scale", Type = typeof(LegendScale))]
    [TemplatePart(Name = "PART_Minimum", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_Maximum", Type = typeof(TextBox))]
    public class PointCloudColorLegend : Control
    {
        /// <summary>
        /// Replacing Settings goes through SettingsReplaced, which moves the Changed subscription
        /// to the new object and refreshes.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register(
            nameof(Settings), typeof(ScalarColorSettings), typeof(PointCloudColorLegend),
            new PropertyMetadata(null, SettingsReplaced));
        /// <summary>
        /// Read-only flag that only Refresh writes, mirroring CanEdit so the template can bind to
        /// it; it defaults to true until the first Refresh.
        /// </summary>
        private static readonly DependencyPropertyKey IsEditingEnabledPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(IsEditingEnabled), typeof(bool), typeof(PointCloudColorLegend), new PropertyMetadata(true));
        public static readonly DependencyProperty IsEditingEnabledProperty = IsEditingEnabledPropertyKey.DependencyProperty;
        public static readonly DependencyProperty AccentBrushProperty = DependencyProperty.Register(
            nameof(AccentBrush), typeof(Brush), typeof(PointCloudColorLegend), Option(SystemColors.HighlightBrush));
        public static readonly DependencyProperty EditorBackgroundProperty = DependencyProperty.Register(
            nameof(EditorBackground), typeof(Brush), typeof(PointCloudColorLegend), Option(SystemColors.WindowBrush));
        public static readonly DependencyProperty HoverBrushProperty = DependencyProperty.Register(
            nameof(HoverBrush), typeof(Brush), typeof(PointCloudColorLegend), Option(SystemColors.ControlLightBrush));
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            nameof(Header), typeof(string), typeof(PointCloudColorLegend), Option("Value"));
        /// <summary>
        /// ValidFormat rejects null or a format string that throws when formatting, so setting such
        /// a value throws instead of breaking every later Format call.
        /// </summary>
        public static readonly DependencyProperty NumberFormatProperty = DependencyProperty.Register(
            nameof(NumberFormat), typeof(string), typeof(PointCloudColorLegend), Option("0.##"), ValidFormat);
        public static readonly DependencyProperty UnitTextProperty = DependencyProperty.Register(
            nameof(UnitText), typeof(string), typeof(PointCloudColorLegend), Option(string.Empty));
        /// <summary>
        /// Null is allowed and means EffectiveCulture falls back to the current culture.
        /// </summary>
        public static readonly DependencyProperty CultureProperty = DependencyProperty.Register(
            nameof(Culture), typeof(CultureInfo), typeof(PointCloudColorLegend), Option(null));
        /// <summary>
        /// Only 2 to 100 ticks are accepted; for example, setting 1 is rejected by the validation
        /// callback.
        /// </summary>
        public static readonly DependencyProperty TickCountProperty = DependencyProperty.Register(
            nameof(TickCount), typeof(int), typeof(PointCloudColorLegend), Option(5), v => (int)v >= 2 && (int)v <= 100);
        /// <summary>
        /// Must be finite and at least 60; NaN and infinities fail Positive.
        /// </summary>
        public static readonly DependencyProperty ScaleHeightProperty = DependencyProperty.Register(
            nameof(ScaleHeight), typeof(double), typeof(PointCloudColorLegend), Option(240d), v => Positive(v) && (double)v >= 60);
        /// <summary>
        /// Must be finite, greater than zero and at most 100.
        /// </summary>
        public static readonly DependencyProperty ScaleWidthProperty = DependencyProperty.Register(
            nameof(ScaleWidth), typeof(double), typeof(PointCloudColorLegend), Option(18d), v => Positive(v) && (double)v <= 100);
        /// <summary>
        /// SmallChange and LargeChange both must be finite and strictly positive; zero is rejected.
        /// </summary>
        public static readonly DependencyProperty SmallChangeProperty = DependencyProperty.Register(
            nameof(SmallChange), typeof(double), typeof(PointCloudColorLegend), Option(1d), Positive);
        public static readonly DependencyProperty LargeChangeProperty = DependencyProperty.Register(
            nameof(LargeChange), typeof(double), typeof(PointCloudColorLegend), Option(10d), Positive);
        public static readonly DependencyProperty SnapToStepProperty = DependencyProperty.Register(
            nameof(SnapToStep), typeof(bool), typeof(PointCloudColorLegend), Option(false));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            nameof(IsReadOnly), typeof(bool), typeof(PointCloudColorLegend), Option(false));
        public static readonly DependencyProperty ShowEditorsProperty = DependencyProperty.Register(
            nameof(ShowEditors), typeof(bool), typeof(PointCloudColorLegend), Option(true));
        public static readonly DependencyProperty MinimumLabelProperty = DependencyProperty.Register(
            nameof(MinimumLabel), typeof(string), typeof(PointCloudColorLegend), Option("Min."));
        public static readonly DependencyProperty MaximumLabelProperty = DependencyProperty.Register(
            nameof(MaximumLabel), typeof(string), typeof(PointCloudColorLegend), Option("Max."));
        public static readonly DependencyProperty MinimumToolTipFormatProperty = DependencyProperty.Register(
            nameof(MinimumToolTipFormat), typeof(string), typeof(PointCloudColorLegend), Option("Range minimum {0}"));
        public static readonly DependencyProperty MaximumToolTipFormatProperty = DependencyProperty.Register(
            nameof(MaximumToolTipFormat), typeof(string), typeof(PointCloudColorLegend), Option("Range maximum {0}"));
        public static readonly DependencyProperty InvalidInputMessageProperty = DependencyProperty.Register(
            nameof(InvalidInputMessage), typeof(string), typeof(PointCloudColorLegend),
            Option("Enter a finite number within the data range. Minimum must not exceed maximum."));

        /// <summary>
        /// Points the default style key at this type so the theme style for PointCloudColorLegend
        /// supplies the template.
        /// </summary>
        static PointCloudColorLegend() =>
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PointCloudColorLegend), new FrameworkPropertyMetadata(typeof(PointCloudColorLegend)));

        /// <summary>
        /// Text each editor held when it was last synced from settings. CommitEditor treats
        /// unchanged text as a no-op, so display rounding never rewrites the value: a Minimum of
        /// 1.234 shown as "1.23" with "0.##" stays 1.234 when Enter is pressed without edits.
        /// </summary>
        private readonly Dictionary<TextBox, string> _originalEditorText = new Dictionary<TextBox, string>();
        private TextBox _minimumEditor;
        private TextBox _maximumEditor;
        private LegendScale _scale;
        /// <summary>
        /// The instance whose Changed handler is attached, kept apart from Settings so
        /// DetachSettings unsubscribes the same object even after the property was replaced.
        /// </summary>
        private ScalarColorSettings _listenedSettings;
        /// <summary>
        /// The instance shown at the last Refresh; a different reference forces focused editors to
        /// be overwritten too.
        /// </summary>
        private ScalarColorSettings _displayedSettings;
        /// <summary>
        /// Reentrancy guard: updating editor text or the scale can lead back into Refresh, and
        /// CommitEditor refuses to run while it is set.
        /// </summary>
        private bool _refreshing;
        /// <summary>
        /// Ensures many refreshes in one dispatcher pass produce a single MappingChanged.
        /// </summary>
        private bool _notificationPending;

        public PointCloudColorLegend()
        {
            // Gives each instance its own settings object rather than a shared metadata default;
            // SetCurrentValue keeps the value source, so styles and bindings still take
            // precedence. IsLoaded is false here, so SettingsReplaced only refreshes.
            SetCurrentValue(SettingsProperty, new ScalarColorSettings());
            // Subscribing on load and dropping it on unload keeps the settings object from holding
            // a handler on an unloaded legend.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        protected override AutomationPeer OnCreateAutomationPeer() => new FrameworkElementAutomationPeer(this);

        /// <summary>
        /// Metadata shared by the option properties: the given default plus a change handler that
        /// calls Refresh.
        /// </summary>
        private static FrameworkPropertyMetadata Option(object value) =>
            new FrameworkPropertyMetadata(value, OnOptionChanged);

        private static void OnOptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            ((PointCloudColorLegend)d).Refresh();

        /// <summary>
        /// Casts to double, so it is only usable for double properties; true only for finite values
        /// above zero.
        /// </summary>
        private static bool Positive(object v) => RangeMath.IsFinite((double)v) && (double)v > 0;

        /// <summary>
        /// Validates a format string by formatting a sample number with the invariant culture; a
        /// FormatException means invalid.
        /// </summary>
        private static bool ValidFormat(object v)
        {
            if (v == null)
                return false;

            try
            {
                123.456.ToString((string)v, CultureInfo.InvariantCulture);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        public ScalarColorSettings Settings
        {
            get => (ScalarColorSettings)GetValue(SettingsProperty);
            set => SetValue(SettingsProperty, value);
        }

        public bool IsEditingEnabled => (bool)GetValue(IsEditingEnabledProperty);

        public Brush AccentBrush
        {
            get => (Brush)GetValue(AccentBrushProperty);
            set => SetValue(AccentBrushProperty, value);
        }

        public Brush EditorBackground
        {
            get => (Brush)GetValue(EditorBackgroundProperty);
            set => SetValue(EditorBackgroundProperty, value);
        }

        public Brush HoverBrush
        {
            get => (Brush)GetValue(HoverBrushProperty);
            set => SetValue(HoverBrushProperty, value);
        }

        public string Header
        {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public string NumberFormat
        {
            get => (string)GetValue(NumberFormatProperty);
            set => SetValue(NumberFormatProperty, value);
        }

        public string UnitText
        {
            get => (string)GetValue(UnitTextProperty);
            set => SetValue(UnitTextProperty, value);
        }

        public CultureInfo Culture
        {
            get => (CultureInfo)GetValue(CultureProperty);
            set => SetValue(CultureProperty, value);
        }

        public int TickCount
        {
            get => (int)GetValue(TickCountProperty);
            set => SetValue(TickCountProperty, value);
        }

        public double ScaleHeight
        {
            get => (double)GetValue(ScaleHeightProperty);
            set => SetValue(ScaleHeightProperty, value);
        }

        public double ScaleWidth
        {
            get => (double)GetValue(ScaleWidthProperty);
            set => SetValue(ScaleWidthProperty, value);
        }

        public double SmallChange
        {
            get => (double)GetValue(SmallChangeProperty);
            set => SetValue(SmallChangeProperty, value);
        }

        public double LargeChange
        {
            get => (double)GetValue(LargeChangeProperty);
            set => SetValue(LargeChangeProperty, value);
        }

        public bool SnapToStep
        {
            get => (bool)GetValue(SnapToStepProperty);
            set => SetValue(SnapToStepProperty, value);
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        public bool ShowEditors
        {
            get => (bool)GetValue(ShowEditorsProperty);
            set => SetValue(ShowEditorsProperty, value);
        }

        public string MinimumLabel
        {
            get => (string)GetValue(MinimumLabelProperty);
            set => SetValue(MinimumLabelProperty, value);
        }

        public string MaximumLabel
        {
            get => (string)GetValue(MaximumLabelProperty);
            set => SetValue(MaximumLabelProperty, value);
        }

        public string MinimumToolTipFormat
        {
            get => (string)GetValue(MinimumToolTipFormatProperty);
            set => SetValue(MinimumToolTipFormatProperty, value);
        }

        public string MaximumToolTipFormat
        {
            get => (string)GetValue(MaximumToolTipFormatProperty);
            set => SetValue(MaximumToolTipFormatProperty, value);
        }

        public string InvalidInputMessage
        {
            get => (string)GetValue(InvalidInputMessageProperty);
            set => SetValue(InvalidInputMessageProperty, value);
        }

        public event EventHandler MappingChanged;
        public event EventHandler RangeChangeCompleted;

        /// <summary>
        /// Detaches before anything else so the old object never keeps the handler; attaching waits
        /// for OnLoaded when not yet loaded.
        /// </summary>
        private static void SettingsReplaced(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var legend = (PointCloudColorLegend)d;
            legend.DetachSettings();
            if (legend.IsLoaded)
                legend.AttachSettings();
            legend.Refresh();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            AttachSettings();
            Refresh();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e) => DetachSettings();

        /// <summary>
        /// Detaching first makes repeated calls safe against double subscription. Frozen settings
        /// cannot change, so no handler is added.
        /// </summary>
        private void AttachSettings()
        {
            DetachSettings();
            _listenedSettings = Settings;
            if (_listenedSettings != null && !_listenedSettings.IsFrozen)
                _listenedSettings.Changed += SettingsChanged;
        }

        /// <summary>
        /// Mirrors the IsFrozen check in AttachSettings, so only a handler that was actually added
        /// is removed.
        /// </summary>
        private void DetachSettings()
        {
            if (_listenedSettings != null && !_listenedSettings.IsFrozen)
                _listenedSettings.Changed -= SettingsChanged;
            _listenedSettings = null;
        }

        private void SettingsChanged(object sender, EventArgs e) => Refresh();

        /// <summary>
        /// Changes to these inherited properties refresh the editors and scale; IsEnabled also
        /// feeds CanEdit and so the editors' read-only state.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ForegroundProperty || e.Property == BackgroundProperty || e.Property == BorderBrushProperty ||
                e.Property == FontSizeProperty || e.Property == FontFamilyProperty || e.Property == FontStyleProperty ||
                e.Property == FontWeightProperty || e.Property == FontStretchProperty || e.Property == IsEnabledProperty)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Old editors are unhooked before the new parts are looked up, so a template swap leaves
        /// no handlers on discarded text boxes. Missing parts resolve to null, which every user of
        /// these fields tolerates.
        /// </summary>
        public override void OnApplyTemplate()
        {
            UnhookEditor(_minimumEditor);
            UnhookEditor(_maximumEditor);
            base.OnApplyTemplate();
            _minimumEditor = GetTemplateChild("PART_Minimum") as TextBox;
            _maximumEditor = GetTemplateChild("PART_Maximum") as TextBox;
            _scale = GetTemplateChild("PART_Scale") as LegendScale;
            HookEditor(_minimumEditor);
            HookEditor(_maximumEditor);
            Refresh();
        }

        private void HookEditor(TextBox editor)
        {
            if (editor == null)
                return;
            editor.GotKeyboardFocus += EditorGotFocus;
            editor.LostKeyboardFocus += EditorLostFocus;
            editor.PreviewKeyDown += EditorKeyDown;
        }

        private void UnhookEditor(TextBox editor)
        {
            if (editor == null)
                return;
            editor.GotKeyboardFocus -= EditorGotFocus;
            editor.LostKeyboardFocus -= EditorLostFocus;
            _originalEditorText.Remove(editor);
            editor.PreviewKeyDown -= EditorKeyDown;
        }

        /// <summary>
        /// Does nothing when not editable; otherwise it raises RangeChangeCompleted even if the
        /// range was already at its reset values.
        /// </summary>
        public void ResetRange()
        {
            if (!CanEdit)
                return;
            Settings.ResetRange();
            Refresh();
            CompleteInteraction();
        }

        /// <summary>
        /// Editing needs non-null, unfrozen settings, an enabled control and IsReadOnly false.
        /// </summary>
        internal bool CanEdit => !IsReadOnly && IsEnabled && Settings != null && !Settings.IsFrozen;

        internal CultureInfo EffectiveCulture => Culture ?? CultureInfo.CurrentCulture;

        internal string Format(double value) => value.ToString(NumberFormat, EffectiveCulture);

        /// <summary>
        /// Tick spacing is the span divided by tickCount minus 1 (the whole span when tickCount is
        /// 1 or less). At 1 or more, labels are integers: 0 to 100 with 5 ticks gives 25, shown as
        /// "25". 0 to 2 with 5 ticks gives 0.5, so NumberFormat is used.
        /// </summary>
        internal string FormatTick(double value, double minimum, double maximum, int tickCount)
        {
            double interval = tickCount <= 1 ? Math.Abs(maximum - minimum) : Math.Abs(maximum - minimum) / (tickCount - 1);
            return interval >= 1 ? value.ToString("0", EffectiveCulture) : value.ToString(NumberFormat, EffectiveCulture);
        }

        internal string FormatTickLabel(double value, double minimum, double maximum, int tickCount)
        {
            string formatted = FormatTick(value, minimum, maximum, tickCount);
            return string.IsNullOrWhiteSpace(UnitText) ? formatted : formatted + " " + UnitText;
        }

        internal string FormatValueLabel(double value)
        {
            string formatted = Format(value);
            return string.IsNullOrWhiteSpace(UnitText) ? formatted : formatted + " " + UnitText;
        }

        /// <summary>
        /// The format receives the unit-suffixed value as {0}; a blank format returns just that
        /// text, and a malformed one falls back to concatenation instead of throwing.
        /// </summary>
        internal string FormatToolTip(string format, double value)
        {
            string text = FormatValueLabel(value);
            if (string.IsNullOrWhiteSpace(format))
                return text;
            try
            {
                return string.Format(EffectiveCulture, format, text);
            }
            catch (FormatException)
            {
                return format + " " + text;
            }
        }

        /// <summary>
        /// Formats the tick and parses it back with the same culture so the returned value equals
        /// its label. With integer labels, 24.6 becomes "25" and then 25. AllowThousands accepts
        /// group separators a custom NumberFormat may emit; a failed parse returns the raw value.
        /// </summary>
        internal double RoundTickValue(double value, double minimum, double maximum, int tickCount)
        {
            double rounded;
            return double.TryParse(FormatTick(value, minimum, maximum, tickCount), NumberStyles.Float | NumberStyles.AllowThousands, EffectiveCulture, out rounded) &&
                   RangeMath.IsFinite(rounded)
                ? rounded
                : value;
        }

        internal void CompleteInteraction() => RangeChangeCompleted?.Invoke(this, EventArgs.Empty);

        internal void Refresh()
        {
            if (_refreshing)
                return;
            _refreshing = true;
            try
            {
                ScalarColorSettings settings = Settings;
                // Reference comparison: a new instance forces editor text, while property changes
                // on the same instance respect a focused editor.
                bool settingsChanged = !ReferenceEquals(_displayedSettings, settings);
                _displayedSettings = settings;
                // Written through the key because the property is read-only to callers.
                SetValue(IsEditingEnabledPropertyKey, CanEdit);
                // The 0 passed for null settings is never shown; UpdateEditor writes empty text
                // when Settings is null.
                UpdateEditor(_minimumEditor, settings == null ? 0 : settings.Minimum, settingsChanged);
                UpdateEditor(_maximumEditor, settings == null ? 0 : settings.Maximum, settingsChanged);
                _scale?.Refresh();
            }
            finally
            {
                _refreshing = false;
            }
            // Runs after the guard is cleared. Posting at Render priority merges all refreshes
            // before rendering into one event, and IsLoaded is rechecked because the control may
            // unload before the callback runs.
            if (!_notificationPending && IsLoaded)
            {
                _notificationPending = true;
                Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
                {
                    _notificationPending = false;
                    if (IsLoaded)
                        MappingChanged?.Invoke(this, EventArgs.Empty);
                }));
            }
        }

        /// <summary>
        /// A focused editor keeps the user's typing unless force is set. A refresh resets the
        /// baseline text and clears any error tooltip.
        /// </summary>
        private void UpdateEditor(TextBox editor, double value, bool force)
        {
            if (editor == null)
                return;
            editor.IsReadOnly = !CanEdit;
            if (force || !editor.IsKeyboardFocusWithin)
            {
                editor.Text = Settings == null ? "" : Format(value);
                _originalEditorText[editor] = editor.Text;
                editor.ClearValue(ToolTipProperty);
            }
        }

        /// <summary>
        /// Reloads the current value in case a refresh was skipped while focused, records it as the
        /// baseline and selects all so typing replaces it.
        /// </summary>
        private void EditorGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var editor = (TextBox)sender;
            ScalarColorSettings settings = Settings;
            if (settings != null)
                editor.Text = Format(editor == _minimumEditor ? settings.Minimum : settings.Maximum);
            _originalEditorText[editor] = editor.Text;
            editor.SelectAll();
        }

        /// <summary>
        /// A failed commit on focus loss reverts the text, so invalid input never stays in an
        /// unfocused editor.
        /// </summary>
        private void EditorLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var editor = (TextBox)sender;
            if (!CommitEditor(editor))
                RestoreEditor(editor);
        }

        /// <summary>
        /// PreviewKeyDown handles Enter and Escape before the TextBox does. A failed Enter commit
        /// leaves the text and error tooltip so the user can correct it.
        /// </summary>
        private void EditorKeyDown(object sender, KeyEventArgs e)
        {
            var editor = (TextBox)sender;
            if (e.Key == Key.Return)
            {
                CommitEditor(editor);
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                RestoreEditor(editor);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Shows the settings value again, makes it the baseline and clears the error tooltip,
        /// though an open popup tip keeps its own timer.
        /// </summary>
        private void RestoreEditor(TextBox editor)
        {
            ScalarColorSettings settings = Settings;
            editor.Text = settings == null ? "" : Format(editor == _minimumEditor ? settings.Minimum : settings.Maximum);
            _originalEditorText[editor] = editor.Text;
            editor.ClearValue(ToolTipProperty);
        }

        /// <summary>
        /// Returns false when not editable or when input is invalid, which callers use to decide
        /// whether to revert.
        /// </summary>
        private bool CommitEditor(TextBox editor)
        {
            if (_refreshing || !CanEdit)
                return false;
            string original;
            // Unchanged text is reformatted but not parsed, so no rounding is written back and no
            // completion event fires.
            if (_originalEditorText.TryGetValue(editor, out original) && editor.Text == original)
            {
                RestoreEditor(editor);
                return true;
            }
            double value;
            ScalarColorSettings settings = Settings;
            bool minimum = editor == _minimumEditor;
            // Input is parsed with EffectiveCulture and must be finite, within DataMinimum to
            // DataMaximum, and must not cross the other end. With Maximum 50, typing 60 in the
            // minimum editor fails, while 50 is accepted. Settings cannot be null here because
            // CanEdit checked it.
            if (!double.TryParse(editor.Text, NumberStyles.Float, EffectiveCulture, out value) ||
                !RangeMath.IsFinite(value) || value < settings.DataMinimum || value > settings.DataMaximum ||
                (minimum ? value > settings.Maximum : value < settings.Minimum))
            {
                // The error is shown as the editor's tooltip and as an immediate popup that a
                // timer closes and stops after three seconds.
                editor.ToolTip = InvalidInputMessage;
                var tip = new ToolTip { Content = InvalidInputMessage, PlacementTarget = editor, IsOpen = true };
                var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
                timer.Tick += (o, e) =>
                {
                    tip.IsOpen = false;
                    timer.Stop();
                };
                timer.Start();
                return false;
            }
            double oldValue = minimum ? settings.Minimum : settings.Maximum;
            // SetCurrentValue leaves any binding or local value on the settings property in place.
            settings.SetCurrentValue(minimum ? ScalarColorSettings.MinimumProperty : ScalarColorSettings.MaximumProperty, value);
            RestoreEditor(editor);
            Refresh();
            // Completion fires only when the stored value changed, so re-entering the same number
            // stays silent.
            if (oldValue != value)
                CompleteInteraction();
            return true;
        }

        /// <summary>
        /// VerifyAccess throws off the owning thread. The snapshot is built from the current
        /// settings values and fails fast when Settings is null.
        /// </summary>
        public ColorMappingSnapshot CreateSnapshot()
        {
            VerifyAccess();
            ScalarColorSettings settings = Settings;
            if (settings == null)
                throw new InvalidOperationException("Assign Settings before creating a scalar mapping.");
            return new ColorMappingSnapshot(settings.Minimum, settings.Maximum, settings.Ramp, settings.IsReversed, settings.OutsideRange);
        }
    }
}
