/*
 * A Freezable holding a data domain (DataMinimum..DataMaximum), a selected range inside it
 * (Minimum..Maximum), a colour ramp, a reverse flag and an outside-range choice. Coercion
 * callbacks bound DataMaximum by DataMinimum, and bound each end of the selected range by the
 * domain and by the other end. These callbacks run again whenever either end of the domain or of
 * the range changes. Every property binds two-way by default. SetDomain writes both domain ends
 * together, coerces the rest once in order and, by default, resets the selection to the whole
 * domain.
 */
using System;
using System.Windows;
using Welletec.Pilot.BimViewer.ViewModel;

namespace Welletec.Pilot.BimViewer.Controls
{
    public sealed class ScalarColorSettings : Freezable
    {
        /// <summary>
        /// Set only inside SetDomain while both domain ends are being written, so that
        /// DomainChanged skips coercing against a half-updated pair, such as 20..10 when moving
        /// from 0..10 to 20..30.
        /// </summary>
        bool _updatingDomain;

        /// <summary>
        /// Freezable needs this factory to create the blank instance that cloning fills with copied
        /// values.
        /// </summary>
        protected override Freezable CreateInstanceCore() => new ScalarColorSettings();

        /// <summary>
        /// Validate callback for the four double properties. A value that RangeMath.IsFinite
        /// rejects makes the set throw and is never stored.
        /// </summary>
        static bool Finite(object value) => RangeMath.IsFinite((double)value);

        /// <summary>
        /// Every property here binds two-way by default, so a binding on Minimum, for example,
        /// writes user changes back to its source without an explicit two-way mode.
        /// </summary>
        static FrameworkPropertyMetadata Meta(
            object value,
            PropertyChangedCallback changed = null,
            CoerceValueCallback coerce = null)
            => new FrameworkPropertyMetadata(
                value,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                changed,
                coerce);

        public double DataMinimum
        {
            get => (double)GetValue(DataMinimumProperty);
            set => SetValue(DataMinimumProperty, value);
        }

        public double DataMaximum
        {
            get => (double)GetValue(DataMaximumProperty);
            set => SetValue(DataMaximumProperty, value);
        }

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public ColorRamp Ramp
        {
            get => (ColorRamp)GetValue(RampProperty);
            set => SetValue(RampProperty, value);
        }

        public bool IsReversed
        {
            get => (bool)GetValue(IsReversedProperty);
            set => SetValue(IsReversedProperty, value);
        }

        public OutsideRangeBehavior OutsideRange
        {
            get => (OutsideRangeBehavior)GetValue(OutsideRangeProperty);
            set => SetValue(OutsideRangeProperty, value);
        }

        /// <summary>
        /// DataMinimum has no coercion of its own; its changes reach the other values only through
        /// DomainChanged.
        /// </summary>
        public static readonly DependencyProperty DataMinimumProperty =
            DependencyProperty.Register(
                nameof(DataMinimum),
                typeof(double),
                typeof(ScalarColorSettings),
                Meta(0.0, DomainChanged),
                Finite);

        public static readonly DependencyProperty DataMaximumProperty =
            DependencyProperty.Register(
                nameof(DataMaximum),
                typeof(double),
                typeof(ScalarColorSettings),
                Meta(1.0, DomainChanged, CoerceDataMaximum),
                Finite);

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register(
                nameof(Minimum),
                typeof(double),
                typeof(ScalarColorSettings),
                Meta(0.0, MinimumChanged, CoerceMinimum),
                Finite);

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register(
                nameof(Maximum),
                typeof(double),
                typeof(ScalarColorSettings),
                Meta(1.0, MaximumChanged, CoerceMaximum),
                Finite);

        public static readonly DependencyProperty RampProperty =
            DependencyProperty.Register(
                nameof(Ramp),
                typeof(ColorRamp),
                typeof(ScalarColorSettings),
                Meta(ColorRamp.Viridis));

        public static readonly DependencyProperty IsReversedProperty =
            DependencyProperty.Register(
                nameof(IsReversed),
                typeof(bool),
                typeof(ScalarColorSettings),
                Meta(false));

        /// <summary>
        /// The validate callback rejects undefined enum values, such as an integer cast to
        /// OutsideRangeBehavior that matches no declared member.
        /// </summary>
        public static readonly DependencyProperty OutsideRangeProperty =
            DependencyProperty.Register(
                nameof(OutsideRange),
                typeof(OutsideRangeBehavior),
                typeof(ScalarColorSettings),
                Meta(OutsideRangeBehavior.Clamp),
                value => Enum.IsDefined(
                    typeof(OutsideRangeBehavior),
                    value));

        /// <summary>
        /// Raises DataMaximum to DataMinimum when it falls below. With DataMinimum 20 and a
        /// requested value of 10, the effective value is 20. The base value stays 10 and takes
        /// effect again once DataMinimum drops to 10 or less.
        /// </summary>
        static object CoerceDataMaximum(DependencyObject d, object v)
            => Math.Max(
                ((ScalarColorSettings)d).DataMinimum,
                (double)v);

        /// <summary>
        /// Bounds Minimum below by DataMinimum and above by the smaller of DataMaximum and Maximum,
        /// where Maximum is first lifted to at least DataMinimum. For a domain of 0..10 and Maximum
        /// 4, the upper bound is min(10, max(0, 4)) = 4.
        /// </summary>
        static object CoerceMinimum(DependencyObject d, object v)
        {
            var s = (ScalarColorSettings)d;

            return RangeMath.Clamp(
                (double)v,
                s.DataMinimum,
                Math.Min(
                    s.DataMaximum,
                    Math.Max(s.DataMinimum, s.Maximum)));
        }

        /// <summary>
        /// The mirror of CoerceMinimum: the lower bound is Minimum held inside the domain, and the
        /// upper bound is DataMaximum. For a domain of 0..10 and Minimum 6, the bounds are max(0,
        /// min(10, 6)) = 6 and 10.
        /// </summary>
        static object CoerceMaximum(DependencyObject d, object v)
        {
            var s = (ScalarColorSettings)d;

            return RangeMath.Clamp(
                (double)v,
                Math.Max(
                    s.DataMinimum,
                    Math.Min(s.DataMaximum, s.Minimum)),
                s.DataMaximum);
        }

        /// <summary>
        /// Order matters here: DataMaximum is settled first so that the range coercions read the
        /// final domain. Each CoerceValue starts again from the base value, so ends that an earlier
        /// domain pushed aside can move back.
        /// </summary>
        static void DomainChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var s = (ScalarColorSettings)d;
            if (s._updatingDomain)
                return;

            s.CoerceValue(DataMaximumProperty);
            s.CoerceValue(MinimumProperty);
            s.CoerceValue(MaximumProperty);
        }

        /// <summary>
        /// Each end of the range re-coerces the other when it changes, so raising Minimum can push
        /// Maximum up with it, and lowering Maximum can pull Minimum down.
        /// </summary>
        static void MinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => d.CoerceValue(MaximumProperty);

        static void MaximumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => d.CoerceValue(MinimumProperty);

        public void SetDomain(double minimum, double maximum, bool resetSelection = true)
        {
            // Ends that RangeMath.IsFinite rejects, or a reversed pair, throw before anything
            // changes. Equal ends are allowed and give a zero-width domain.
            if (!RangeMath.IsFinite(minimum) || !RangeMath.IsFinite(maximum) || minimum > maximum)
                throw new ArgumentOutOfRangeException(nameof(minimum));

            // WritePreamble throws if this Freezable is frozen or is used from a thread other than
            // its own.
            WritePreamble();

            _updatingDomain = true;
            try
            {
                // SetCurrentValue changes the value without replacing any bindings set on these
                // properties.
                SetCurrentValue(DataMinimumProperty, minimum);
                SetCurrentValue(DataMaximumProperty, maximum);
            }
            finally
            {
                _updatingDomain = false;
            }

            // With the flag cleared, the coercions skipped during the writes run once, in the same
            // order as in DomainChanged.
            CoerceValue(DataMaximumProperty);
            CoerceValue(MinimumProperty);
            CoerceValue(MaximumProperty);

            // When resetSelection is false, the old selection is kept and is only narrowed by the
            // coercions above.
            if (resetSelection)
                ResetRange();
        }

        /// <summary>
        /// Selects the whole domain. DataMinimum and DataMaximum always fall inside the bounds the
        /// range coercions compute, so neither write is narrowed.
        /// </summary>
        public void ResetRange()
        {
            SetCurrentValue(MinimumProperty, DataMinimum);
            SetCurrentValue(MaximumProperty, DataMaximum);
        }
    }
}
