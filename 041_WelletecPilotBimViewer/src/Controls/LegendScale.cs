/*
 * Draws a vertical color legend: a gradient bar of the owner's color map, tick labels beside it,
 * and two draggable thumbs that mark the Minimum and Maximum of the owner's ScalarColorSettings.
 * Dragging, arrow and page keys, and UI Automation SetValue calls all go through SetBoundary.
 * SetBoundary clamps the value, optionally rounds or snaps it, writes it into the settings and
 * calls Owner.Refresh. Refresh moves the thumbs to the pixel rows of the current values, updates
 * their tooltips and automation names, and has each RangeThumb raise a value-changed automation
 * event. RangeThumbPeer exposes each thumb as a slider whose bounds keep the lower thumb at or
 * below the upper one.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Welletec.Pilot.BimViewer.Controls
{
    public sealed class LegendScale : Canvas
    {
        /// <summary>
        /// The lower thumb's top edge marks the Minimum row; the upper thumb's bottom edge marks
        /// the Maximum row (see Refresh).
        /// </summary>
        private readonly RangeThumb _lower;
        private readonly RangeThumb _upper;
        /// <summary>
        /// Pixel position of the current drag, recomputed on every DragDelta from the handle's
        /// value rather than accumulated.
        /// </summary>
        private double _dragY;
        /// <summary>
        /// Height of each thumb and of the top and bottom margins, so a thumb at either data
        /// extreme still fits inside the control; the bar occupies ActualHeight minus two Edges.
        /// </summary>
        private const double Edge = 14;

        /// <summary>
        /// Changing the owner re-runs Refresh; Refresh returns early while the thumbs do not yet
        /// exist.
        /// </summary>
        public static readonly DependencyProperty OwnerProperty =
            DependencyProperty.Register(nameof(Owner), typeof(PointCloudColorLegend), typeof(LegendScale),
                new PropertyMetadata(null, (d, _) => ((LegendScale)d).Refresh()));

        /// <summary>
        /// Applied to both thumbs through a binding made in CreateThumb.
        /// </summary>
        public static readonly DependencyProperty HandleStyleProperty =
            DependencyProperty.Register(nameof(HandleStyle), typeof(Style), typeof(LegendScale));

        public PointCloudColorLegend Owner
        {
            get => (PointCloudColorLegend)GetValue(OwnerProperty);
            set => SetValue(OwnerProperty, value);
        }
        public Style HandleStyle
        {
            get => (Style)GetValue(HandleStyleProperty);
            set => SetValue(HandleStyleProperty, value);
        }

        public LegendScale()
        {
            // A transparent background ensures that empty parts of the
            // control surface also participate in hit testing.
            Background = Brushes.Transparent;
            AutomationProperties.SetAutomationId(this, "PointCloudScale");
            _lower = CreateThumb(true);
            _upper = CreateThumb(false);
            Children.Add(_lower);
            Children.Add(_upper);
            // Thumb positions depend on ActualHeight, so every resize must reposition them.
            SizeChanged += (_, _) => Refresh();
        }

        protected override AutomationPeer OnCreateAutomationPeer()
            => new FrameworkElementAutomationPeer(this);

        /// <summary>
        /// At least 24, otherwise the scale width plus 6; with no owner the width 18 gives 24, and
        /// ScaleWidth 30 gives 36.
        /// </summary>
        private double HandleWidth => Math.Max(24, (Owner?.ScaleWidth ?? 18) + 6);
        /// <summary>
        /// Centers the bar inside the handle width: ScaleWidth 30 gives (36 - 30) / 2 = 3,
        /// ScaleWidth 10 gives (24 - 10) / 2 = 7.
        /// </summary>
        private double BarLeft => (HandleWidth - (Owner?.ScaleWidth ?? 18)) / 2;
        /// <summary>
        /// Labels start clear of both the handles and the bar: ScaleWidth 30 gives max(40, 3 + 30 +
        /// 8) = 41.
        /// </summary>
        private double LabelLeft => Math.Max(HandleWidth + 4, BarLeft + (Owner?.ScaleWidth ?? 18) + 8);

        private RangeThumb CreateThumb(bool lower)
        {
            var thumb = new RangeThumb(this, lower)
            {
                Width = 24, Height = Edge, Focusable = true, Cursor = Cursors.SizeNS,
                VerticalContentAlignment = lower ? VerticalAlignment.Top : VerticalAlignment.Bottom
            };
            AutomationProperties.SetAutomationId(thumb,
                lower ? "PointCloudMinimumThumb" : "PointCloudMaximumThumb");
            thumb.SetBinding(StyleProperty, new Binding(nameof(HandleStyle)) { Source = this });
            thumb.DragStarted += (_, _) =>
            {
                // Seeds the drag position and takes focus so that later key presses reach this
                // thumb.
                _dragY = ToY(lower ? Settings.Minimum : Settings.Maximum);
                thumb.Focus();
            };
            thumb.DragDelta += (_, e) =>
            {
                // The thumb reports the change relative to where it is currently drawn, so the
                // drag position is the handle's current value position plus that change; rounding
                // or clamping of earlier steps then does not make the handle lag behind the pointer.
                _dragY = ToY(lower ? Settings.Minimum : Settings.Maximum) + e.VerticalChange;
                SetBoundary(lower, FromY(_dragY), roundToScale: true);
            };
            // A drag commits once, at its end; the DragDelta steps only call SetBoundary.
            thumb.DragCompleted += (_, _) => Owner?.CompleteInteraction();
            thumb.PreviewKeyDown += (_, e) =>
            {
                // When editing is not possible the key stays unhandled, so other handlers still
                // receive it.
                if (Owner is null || Settings is null || !Owner.CanEdit) return;
                double value = lower ? Settings.Minimum : Settings.Maximum;
                switch (e.Key)
                {
                    case Key.Up:
                    case Key.Right:
                        value += Owner.SmallChange; break;
                    case Key.Left:
                    case Key.Down:
                        value -= Owner.SmallChange; break;
                    case Key.PageUp:
                        value += Owner.LargeChange; break;
                    case Key.PageDown:
                        value -= Owner.LargeChange; break;
                    case Key.Home:
                        // Home and End jump to the ends of the thumb's allowed range: for the
                        // lower thumb the data minimum and the current maximum, for the upper
                        // thumb the current minimum and the data maximum.
                        value = lower ? Settings.DataMinimum : Settings.Minimum; break;
                    case Key.End:
                        value = lower ? Settings.Maximum : Settings.DataMaximum; break;
                    default:
                        // Other keys are left unhandled.
                        return;
                }
                SetBoundary(lower, value);
                // Unlike a drag, each key press is a complete interaction.
                Owner.CompleteInteraction();
                e.Handled = true;
            };
            return thumb;
        }

        internal ScalarColorSettings Settings => Owner?.Settings;
        /// <summary>
        /// Never below 1, so FromY never divides by zero; for example ActualHeight 20 gives 1.
        /// </summary>
        private double PlotHeight => Math.Max(1, ActualHeight - Edge * 2);
        /// <summary>
        /// Puts DataMaximum at the top. With data 0..100 and ActualHeight 228, PlotHeight is 200,
        /// and value 25 normalizes to 0.25, giving y = 14 + 0.75 * 200 = 164.
        /// </summary>
        private double ToY(double value)
            => Edge + (1 - RangeMath.Normalize(value, Settings.DataMinimum, Settings.DataMaximum)) * PlotHeight;
        /// <summary>
        /// Reverses ToY's pixel formula: y 164 gives the fraction 1 - 150 / 200 = 0.25 of the way
        /// from DataMinimum to DataMaximum.
        /// </summary>
        private double FromY(double y)
            => RangeMath.Lerp(Settings.DataMinimum, Settings.DataMaximum,
                1 - (y - Edge) / PlotHeight);

        private int VisibleTickCount
        {
            get
            {
                // An empty data range has only one meaningful label.
                if (Settings.DataMinimum == Settings.DataMaximum) return 1;

                // Labels of adjacent ticks must stay readable.
                double fitCount = PlotHeight / (Owner.FontSize * 2.5);
                // With PlotHeight 200 and FontSize 12, fitCount is 6.67, giving 7 ticks, capped at
                // TickCount and never fewer than 2.
                return Math.Min(Owner.TickCount, Math.Max(2, (int)fitCount + 1));
            }
        }

        /// <summary>
        /// Steps: clamp to the data range; round to a tick value only for drags without snapping;
        /// snap to a multiple of SmallChange counted from DataMinimum; finally clamp against the
        /// other boundary so Minimum never exceeds Maximum.
        /// </summary>
        internal void SetBoundary(bool lower, double value, bool roundToScale = false)
        {
            if (Owner is null || Settings is null || !Owner.CanEdit || double.IsNaN(value)) return;
            var current = Settings;
            value = RangeMath.Clamp(value, current.DataMinimum, current.DataMaximum);
            if (roundToScale && !Owner.SnapToStep)
                value = Owner.RoundTickValue(value, current.DataMinimum, current.DataMaximum,
                    VisibleTickCount);
            if (Owner.SnapToStep)
            {
                double steps = (value - current.DataMinimum) / Owner.SmallChange;
                // With DataMinimum 0, SmallChange 5 and value 12, steps is 2.4, which rounds to 2
                // and gives 10. When SmallChange is 0, steps is not finite and the value is left
                // as it is.
                if (RangeMath.IsFinite(steps)) value = current.DataMinimum + Math.Round(steps) * Owner.SmallChange;
            }
            value = lower ? RangeMath.Clamp(value, current.DataMinimum, current.Maximum)
                          : RangeMath.Clamp(value, current.Minimum, current.DataMaximum);
            // SetCurrentValue changes the effective value without replacing any binding on the
            // settings property.
            if (lower) current.SetCurrentValue(ScalarColorSettings.MinimumProperty, value);
            else current.SetCurrentValue(ScalarColorSettings.MaximumProperty, value);
            Owner.Refresh();
        }

        internal void Refresh()
        {
            if (_lower is null) return;
            bool enabled = Owner is not null && Settings is not null;
            // Hidden rather than Collapsed, so the thumbs keep their layout slots.
            _lower.Visibility = _upper.Visibility = enabled ? Visibility.Visible : Visibility.Hidden;
            if (!enabled) { InvalidateMeasure(); InvalidateVisual(); return; }
            _lower.Width = _upper.Width = HandleWidth;
            SetLeft(_lower, 0); SetLeft(_upper, 0);
            SetTop(_lower, ToY(Settings.Minimum));
            // Shifted up by a thumb height so that the upper thumb's bottom edge sits on the
            // Maximum row.
            SetTop(_upper, ToY(Settings.Maximum) - Edge);
            // An empty data range gives no span to drag across.
            _lower.IsEnabled = _upper.IsEnabled = Owner.CanEdit && Settings.DataMinimum != Settings.DataMaximum;
            _lower.ToolTip = Owner.FormatToolTip(Owner.MinimumToolTipFormat, Settings.Minimum);
            _upper.ToolTip = Owner.FormatToolTip(Owner.MaximumToolTipFormat, Settings.Maximum);
            AutomationProperties.SetName(_lower, Owner.MinimumLabel);
            AutomationProperties.SetName(_upper, Owner.MaximumLabel);
            // Each thumb raises an automation event only if its value changed since the last call.
            _lower.NotifyValue(); _upper.NotifyValue();
            InvalidateMeasure(); InvalidateVisual();
        }

        protected override Size MeasureOverride(Size constraint)
        {
            base.MeasureOverride(constraint);
            // Fallback size when there is nothing to draw.
            if (Owner is null || Settings is null) return new Size(80, 240);
            double width = 0;
            // Measures labels for every configured tick rather than only the visible ones, so the
            // width does not depend on the height.
            for (int i = 0; i < Owner.TickCount; i++)
            {
                double value = RangeMath.Lerp(
                    Settings.DataMinimum, Settings.DataMaximum,
                    i / (double)(Owner.TickCount - 1));
                width = Math.Max(width, Text(Owner.FormatTickLabel(
                    value, Settings.DataMinimum, Settings.DataMaximum,
                    Owner.TickCount)).Width);
            }
            return new Size(LabelLeft + width, Owner.ScaleHeight);
        }

        /// <summary>
        /// Uses the owner's font and culture; PixelsPerDip comes from this element's DPI.
        /// </summary>
        private FormattedText Text(string text)
            => new(
                text,
                Owner.EffectiveCulture,
                FlowDirection.LeftToRight,
                new Typeface(
                    Owner.FontFamily,
                    Owner.FontStyle,
                    Owner.FontWeight,
                    Owner.FontStretch),
                Owner.FontSize,
                Owner.Foreground ?? SystemColors.ControlTextBrush,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (Owner is null || Settings is null) return;
            var settings = Settings;
            var snapshot = Owner.CreateSnapshot();
            // The gradient runs from bottom (offset 0) to top (offset 1), matching DataMinimum at
            // the bottom.
            var brush = new LinearGradientBrush
            {
                StartPoint = new Point(0, 1), EndPoint = new Point(0, 0),
                ColorInterpolationMode = ColorInterpolationMode.SRgbLinearInterpolation
            };
            double lower = RangeMath.Normalize(settings.Minimum, settings.DataMinimum, settings.DataMaximum);
            double upper = RangeMath.Normalize(settings.Maximum, settings.DataMinimum, settings.DataMaximum);
            // With Minimum equal to Maximum, two stops meet at the same offset, which gives a hard
            // step: the start color below the boundary and the end color above it.
            if (settings.Minimum == settings.Maximum)
            {
                brush.GradientStops.Add(new GradientStop(ToColor(snapshot.SampleNormalized(0)), 0));
                brush.GradientStops.Add(new GradientStop(ToColor(snapshot.SampleNormalized(0)), lower));
                brush.GradientStops.Add(new GradientStop(ToColor(snapshot.SampleNormalized(1)), upper));
                brush.GradientStops.Add(new GradientStop(ToColor(snapshot.SampleNormalized(1)), 1));
            }
            else
            {
                // Otherwise the color map is stretched over [lower, upper] with 65 stops, and the
                // areas outside keep the end colors. With data 0..100, Minimum 20 and Maximum 60,
                // stop 32 samples 0.5 at offset 0.2 + 0.4 * 0.5 = 0.4.
                brush.GradientStops.Add(new GradientStop(ToColor(snapshot.SampleNormalized(0)), 0));
                const int steps = 64;
                for (int i = 0; i <= steps; i++)
                    brush.GradientStops.Add(new GradientStop(
                        ToColor(snapshot.SampleNormalized(i / (double)steps)),
                        lower + (upper - lower) * i / steps));
                brush.GradientStops.Add(new GradientStop(ToColor(snapshot.SampleNormalized(1)), 1));
            }
            brush.Freeze();
            var bar = new Rect(BarLeft, Edge, Owner.ScaleWidth, PlotHeight);
            // An empty data range is shown as one solid mid-map color.
            dc.DrawRectangle(
                settings.DataMinimum == settings.DataMaximum
                    ? (Brush)new SolidColorBrush(ToColor(snapshot.SampleNormalized(0.5)))
                    : brush,
                new Pen(Owner.BorderBrush ?? SystemColors.ActiveBorderBrush, 1), bar);
            // Marks a collapsed range with a 1-pixel line in the mid color at its row.
            if (settings.Minimum == settings.Maximum && settings.DataMinimum != settings.DataMaximum)
                dc.DrawRectangle(new SolidColorBrush(
                    ToColor(snapshot.SampleNormalized(0.5))), null,
                    new Rect(BarLeft, ToY(settings.Minimum) - 0.5, Owner.ScaleWidth, 1));
            // Hidden values are dimmed by overlaying the background at 80 % opacity above Maximum
            // and below Minimum.
            if (settings.OutsideRange == OutsideRangeBehavior.Hide)
            {
                dc.PushOpacity(0.8);
                dc.DrawRectangle(Owner.Background ?? SystemColors.ControlBrush, null,
                    new Rect(BarLeft, Edge, Owner.ScaleWidth, ToY(settings.Maximum) - Edge));
                dc.DrawRectangle(Owner.Background ?? SystemColors.ControlBrush, null,
                    new Rect(BarLeft, ToY(settings.Minimum), Owner.ScaleWidth,
                        ActualHeight - Edge - ToY(settings.Minimum)));
                dc.Pop();
            }
            int tickCount = VisibleTickCount;
            for (int i = 0; i < tickCount; i++)
            {
                // A single tick sits in the middle of the bar.
                double t = tickCount == 1 ? 0.5 : i / (double)(tickCount - 1);
                double y = Edge + (1 - t) * PlotHeight;
                var label = Text(Owner.FormatTickLabel(RangeMath.Lerp(
                    settings.DataMinimum, settings.DataMaximum, t),
                    settings.DataMinimum, settings.DataMaximum, tickCount));
                // Centers each label vertically on its tick row.
                dc.DrawText(label, new Point(LabelLeft, y - label.Height / 2));
            }
        }

        /// <summary>
        /// Unpacks ARGB with alpha in the top byte: 0xFF0080FF gives A 255, R 0, G 128, B 255.
        /// </summary>
        internal static Color ToColor(uint c) =>
            Color.FromArgb((byte)(c >> 24), (byte)(c >> 16), (byte)(c >> 8), (byte)c);
    }

    internal sealed class RangeThumb : Thumb
    {
        internal readonly LegendScale Scale;
        internal readonly bool Lower;
        /// <summary>
        /// Value last reported to automation; it starts at 0.
        /// </summary>
        private double _lastValue;

        internal RangeThumb(LegendScale scale, bool lower)
        {
            Scale = scale;
            Lower = lower;
        }

        /// <summary>
        /// 0 when no settings are attached.
        /// </summary>
        internal double Value => Scale.Settings is { } settings
            ? Lower ? settings.Minimum : settings.Maximum
            : 0;

        protected override AutomationPeer OnCreateAutomationPeer()
            => new RangeThumbPeer(this);

        internal void NotifyValue()
        {
            // Returns a peer only if one has already been created, so no events are raised before
            // an automation client asks for the element.
            var peer = UIElementAutomationPeer.FromElement(this);
            double value = Value;
            if (peer is not null && _lastValue != value)
                peer.RaisePropertyChangedEvent(
                    RangeValuePatternIdentifiers.ValueProperty,
                    _lastValue, value);
            // Updated even without a peer, so a later event reports a current old value.
            _lastValue = value;
        }
    }

    internal sealed class RangeThumbPeer : FrameworkElementAutomationPeer, IRangeValueProvider
    {
        private readonly RangeThumb _thumb;

        internal RangeThumbPeer(RangeThumb thumb) : base(thumb) => _thumb = thumb;

        protected override string GetClassNameCore() => "ColorRangeThumb";
        protected override AutomationControlType GetAutomationControlTypeCore()
            => AutomationControlType.Slider;

        /// <summary>
        /// The peer itself supplies the RangeValue pattern; other patterns come from the base
        /// class.
        /// </summary>
        public override object GetPattern(PatternInterface patternInterface)
            => patternInterface == PatternInterface.RangeValue ? this : base.GetPattern(patternInterface);

        public bool IsReadOnly => !_thumb.IsEnabled;
        public double LargeChange => _thumb.Scale.Owner?.LargeChange ?? 10;
        public double SmallChange => _thumb.Scale.Owner?.SmallChange ?? 1;
        /// <summary>
        /// The lower thumb may move up to the current Maximum, the upper thumb up to DataMaximum;
        /// without settings the range is 0..1.
        /// </summary>
        public double Maximum => _thumb.Scale.Settings is { } settings
            ? _thumb.Lower ? settings.Maximum : settings.DataMaximum
            : 1;
        /// <summary>
        /// The lower thumb may move down to DataMinimum, the upper thumb down to the current
        /// Minimum.
        /// </summary>
        public double Minimum => _thumb.Scale.Settings is { } settings
            ? _thumb.Lower ? settings.DataMinimum : settings.Minimum
            : 0;
        public double Value => _thumb.Value;

        /// <summary>
        /// Rejects a disabled thumb and any non-finite or out-of-range value with the exceptions
        /// that UI Automation clients expect, then applies and commits the value in the same way as
        /// a key press.
        /// </summary>
        public void SetValue(double value)
        {
            if (IsReadOnly) throw new ElementNotEnabledException();
            if (!RangeMath.IsFinite(value) || value < Minimum || value > Maximum)
                throw new ArgumentOutOfRangeException(nameof(value));
            _thumb.Scale.SetBoundary(_thumb.Lower, value);
            _thumb.Scale.Owner.CompleteInteraction();
        }
    }
}
