using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Welletec.Pilot.VisualElements
{
    /// <summary>
    /// Attached properties for TextBlock: MaxLines caps height at a whole number of lines and
    /// publishes the measured line count, and EnableAutoTooltip shows the full text as a tooltip
    /// when it is cut off.
    /// </summary>
    public static class TextBlockServices
    {
        // This is code and mark-up for TextBlock.MaxLines attached property
        public static readonly DependencyProperty MaxLinesProperty =
                DependencyProperty.RegisterAttached("MaxLines", typeof(Int32), typeof(TextBlockServices),
                new FrameworkPropertyMetadata(Int32.MaxValue, FrameworkPropertyMetadataOptions.AffectsMeasure,
                    new PropertyChangedCallback(OnMaxLinesChanged)));

        /// <summary>
        /// Read-only count of lines filled, -1 until the first size change after MaxLines is set.
        /// </summary>
        private static readonly DependencyPropertyKey LinesCountPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly("LinesCount", typeof(Int32), typeof(TextBlockServices),
            new PropertyMetadata(-1));

        public static readonly DependencyProperty LinesCountProperty = LinesCountPropertyKey.DependencyProperty;

        [AttachedPropertyBrowsableForType(typeof(TextBlock))]
        public static Int32 GetMaxLines(DependencyObject obj)
        {
            return (Int32)obj.GetValue(MaxLinesProperty);
        }

        [AttachedPropertyBrowsableForType(typeof(TextBlock))]
        public static void SetMaxLines(DependencyObject obj, Int32 value)
        {
            obj.SetValue(MaxLinesProperty, value);
        }

        private static void OnMaxLinesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = (TextBlock)d;

            // Int32.MaxValue means no limit; the handler is added only when going from no limit to
            // a limit, so repeated limits do not stack handlers.
            if (e.NewValue != DependencyProperty.UnsetValue
                && !e.NewValue.Equals(Int32.MaxValue))
            {
                if (e.OldValue == DependencyProperty.UnsetValue 
                    || e.OldValue.Equals(Int32.MaxValue))
                {
                    textBlock.SizeChanged += OnTextBlockSizeChanged_MaxLinesHandler;
                }

                // Height is fixed from the line height at this moment; later font changes do not
                // update it.
                SetMaxHeight(textBlock, (Int32)e.NewValue);
            }
            else
            {
                textBlock.SizeChanged -= OnTextBlockSizeChanged_MaxLinesHandler;
            }
        }

        private static void OnTextBlockSizeChanged_MaxLinesHandler(object sender, SizeChangedEventArgs e)
        {
            var textBlock = (TextBlock)sender;

            var lineHeight = GetLineHeight(textBlock);
            // Rounds up so a partial line counts, e.g. 50 px high at 16 px per line gives 4.
            var linesCount = Convert.ToInt32(Math.Ceiling(textBlock.ActualHeight / lineHeight));

            textBlock.SetValue(LinesCountPropertyKey, linesCount);
        }

        private static void SetMaxHeight(TextBlock textBlock, Int32 maxLines)
        {
            var lineHeight = GetLineHeight(textBlock);

            // E.g. 3 lines at 16 px per line give a MaxHeight of 48.
            textBlock.MaxHeight = maxLines * lineHeight;
        }

        private static Double GetLineHeight(TextBlock textBlock)
        {
            var fontSize = textBlock.FontSize;

            var textFormattingMode = TextOptions.GetTextFormattingMode(textBlock);
            var lineSpacing = textBlock.FontFamily.LineSpacing;

            // This doesn't account for any extra spacing added via properties
            // like LineStackingStrategy and LineHeight

            // HACK: we can't tell exactly what the line spacing will be in
            // Ideal mode, so pick Display hoping we're on a multiple of 1/96"
            if (textFormattingMode == TextFormattingMode.Display)
            {
                var presentationSource = PresentationSource.FromVisual(textBlock);
                if (presentationSource != null
                    && presentationSource.CompositionTarget != null)
                {
                    // M22 is the vertical device scale, so in Display mode the line height is
                    // rounded in device pixels, e.g. 12 × 1.2 × 1.25 = 18.
                    var m22 = presentationSource.CompositionTarget.TransformToDevice.M22;

                    return Math.Round(fontSize * lineSpacing * m22);
                }
            }

            return Math.Round(fontSize * lineSpacing);
        }


        public static readonly DependencyProperty TargetTooltipElementProperty =
                DependencyProperty.RegisterAttached(
                    "TargetTooltipElement",
                    typeof (FrameworkElement),
                    typeof (TextBlockServices),
                    new PropertyMetadata(null));

        [AttachedPropertyBrowsableForType(typeof(TextBlock))]
        public static int GetLinesCount(DependencyObject obj)
        {
            return (int)obj.GetValue(LinesCountProperty);
        }

        public static readonly DependencyProperty EnableAutoTooltipProperty =
            DependencyProperty.RegisterAttached(
                "EnableAutoTooltip",
                typeof(bool),
                typeof(TextBlockServices),
                new PropertyMetadata(false, OnEnabgleAutoTooltipChanged));

        [AttachedPropertyBrowsableForType(typeof(TextBlock))]
        public static bool GetEnableAutoTooltip(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnableAutoTooltipProperty);
        }

        [AttachedPropertyBrowsableForType(typeof(TextBlock))]
        public static void SetEnableAutoTooltip(DependencyObject obj, bool value)
        {
            obj.SetValue(EnableAutoTooltipProperty, value);
        }

        public static FrameworkElement GetTargetTooltipElement(DependencyObject obj)
        {
            return (FrameworkElement)obj.GetValue(TargetTooltipElementProperty);
        }

        public static void SetTargetTooltipElement(DependencyObject obj, FrameworkElement value)
        {
            obj.SetValue(TargetTooltipElementProperty, value);
        }

        /// <summary>
        /// The sender must be a TextBlock or the cast throws.
        /// </summary>
        private static void OnEnabgleAutoTooltipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBlock textblock = (TextBlock)d;

            if (e.NewValue.Equals(true))
            {
                textblock.SizeChanged += OnTextBlockSizeChanged_AutoTooltipHandler;
            }
            else
            {
                textblock.SizeChanged -= OnTextBlockSizeChanged_AutoTooltipHandler;
            }
        }

        private static void OnTextBlockSizeChanged_AutoTooltipHandler(object sender, SizeChangedEventArgs e)
        {
            TextBlock textBlock = (TextBlock)sender;

            bool isTruncated;

            // The text is measured again without the limit in the wrapping direction and compared
            // with the space it has, margins included.
            switch (textBlock.TextWrapping)
            {
                case TextWrapping.NoWrap:
                    {
                        // The raw local value is saved, not the effective one, so putting it back
                        // also restores an unset or bound value.
                        var previousMaxWidth = textBlock.GetValue(FrameworkElement.MaxWidthProperty);
                        textBlock.MaxWidth = Double.PositiveInfinity;
                        // The height stays fixed so only the width can grow.
                        textBlock.Measure(new Size(Double.PositiveInfinity, textBlock.ActualHeight));

                        double width = textBlock.DesiredSize.Width;
                        isTruncated = textBlock.ActualWidth + textBlock.Margin.Left + textBlock.Margin.Right < width;

                        // Restore previous MaxWidth
                        textBlock.SetValue(FrameworkElement.MaxWidthProperty, previousMaxWidth);

                        break;
                    }
                case TextWrapping.Wrap:
                    {
                        var prevMaxHeight = textBlock.GetValue(FrameworkElement.MaxHeightProperty);
                        textBlock.MaxHeight = Double.PositiveInfinity;
                        // Measures at the current width so only the height can grow, which also
                        // covers a MaxLines cap.
                        textBlock.Measure(new Size(textBlock.ActualWidth, Double.PositiveInfinity));

                        double height = textBlock.DesiredSize.Height;
                        isTruncated = textBlock.ActualHeight + textBlock.Margin.Top + textBlock.Margin.Bottom < height;

                        // Restore previous MaxHeight
                        textBlock.SetValue(FrameworkElement.MaxHeightProperty, prevMaxHeight);

                        break;
                    }
                case TextWrapping.WrapWithOverflow:
                    throw new NotSupportedException("WrapWithOverflow is not supported scenario.");
                default:
                    throw new ArgumentException("Invalid TextWrapping value");
            }

            // The tooltip may sit on another element, but it is always placed relative to this
            // TextBlock.
            var targetElement = GetTargetTooltipElement(textBlock) ?? textBlock;

            System.Windows.Controls.ToolTipService.SetPlacementTarget(targetElement, textBlock);

            if (isTruncated)
            {
                // Set tooltip binding
                var binding = new System.Windows.Data.Binding("Text")
                {
                    Source = textBlock,
                };

                textBlock.SetBinding(FrameworkElement.ToolTipProperty, binding);
            }
            else
            {
                // Clear tooltip binding
                System.Windows.Data.BindingOperations.ClearBinding(textBlock, FrameworkElement.ToolTipProperty);
            }
        }
    }
}
