using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Welletec.Pilot.Theme.Tools
{
    /// <summary>
    /// Provides attached properties and methods for manipulations with <see cref="TextBlock"/> component.
    /// </summary>
    public static class TextBlockServices
    {
        #region MaxLines attached property

        /// <summary>
        /// Backing storage for MaxLines attached property
        /// </summary>
        public static readonly DependencyProperty MaxLinesProperty =
            DependencyProperty.RegisterAttached(
                nameof(MaxLinesProperty).Replace("Property", ""),
                typeof (int),
                typeof (TextBlockServices),
                new FrameworkPropertyMetadata(int.MaxValue, FrameworkPropertyMetadataOptions.AffectsMeasure, OnMaxLinesChanged));

        /// <summary>
        /// Gets maximum number of lines displayed in <see cref="TextBlock"/>
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof (TextBlock))]
        public static int GetMaxLines(DependencyObject obj)
        {
            return (int) obj.GetValue(MaxLinesProperty);
        }

        /// <summary>
        /// Sets maximum number of lines displayed in <see cref="TextBlock"/>
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof (TextBlock))]
        public static void SetMaxLines(DependencyObject obj, int value)
        {
            obj.SetValue(MaxLinesProperty, value);
        }

        /// <summary>
        /// Hooks the size handler that keeps LinesCount current when the limit first leaves its
        /// int.MaxValue default, then applies the height cap for the new limit.
        /// </summary>
        private static void OnMaxLinesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = (FrameworkElement) d;
            if (e.NewValue != DependencyProperty.UnsetValue && !e.NewValue.Equals(int.MaxValue))
            {
                if (e.OldValue == DependencyProperty.UnsetValue || e.OldValue.Equals(int.MaxValue))
                    textBlock.SizeChanged += OnTextBlockSizeChanged_MaxLinesHandler;

                SetMaxHeight(textBlock, (int) e.NewValue);
            }
            else
            {
                textBlock.SizeChanged -= OnTextBlockSizeChanged_MaxLinesHandler;
                // Back at no limit, the cap written for the old limit is lifted too.
                textBlock.ClearValue((bool)textBlock.GetValue(MaxLinesSetsAbsoluteHeightProperty)
                    ? FrameworkElement.HeightProperty
                    : FrameworkElement.MaxHeightProperty);
            }
        }

        /// <summary>
        /// LinesCount is the rendered height in whole lines, rounded up. For example, 50 px of
        /// height with 16 px lines gives ceil(3.125) = 4.
        /// </summary>
        private static void OnTextBlockSizeChanged_MaxLinesHandler(object sender, SizeChangedEventArgs e)
        {
            var tb = (FrameworkElement) sender;
            var lineHeight = GetLineHeight(tb);
            var linesCount = Convert.ToInt32(Math.Ceiling(tb.ActualHeight/lineHeight));

            tb.SetValue(LinesCountPropertyKey, linesCount);
        }

        /// <summary>
        /// int.MaxValue is the default and means no limit, so nothing is capped. Otherwise the cap
        /// is lines × line height: 3 lines × 16 px = 48 px.
        /// </summary>
        private static void SetMaxHeight(FrameworkElement textBlock, int maxLines)
        {
            if (maxLines == int.MaxValue)
                return; //No need to do anything

            var lineHeight = GetLineHeight(textBlock);
            var maxLinesHeight = maxLines*lineHeight;
            // This value is inherited, so an ancestor can switch every text element below it to a
            // fixed Height instead of MaxHeight.
            if ((bool)textBlock.GetValue(MaxLinesSetsAbsoluteHeightProperty))
                textBlock.Height = maxLinesHeight;
            else
                textBlock.MaxHeight = maxLinesHeight;
        }

        #region MaxLinesSetsAbsoluteHeight attached property

        /// <summary>
        /// Backing storage for MaxLinesSetsAbsoluteHeight attached property
        /// </summary>
        public static readonly DependencyProperty MaxLinesSetsAbsoluteHeightProperty =
            DependencyProperty.RegisterAttached(
                nameof(MaxLinesSetsAbsoluteHeightProperty).Replace("Property", ""),
                typeof (bool),
                typeof (TextBlockServices),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits,
                    OnMaxLinesSetsAbsoluteHeight));

        /// <summary>
        /// Sets a value indicating whether <see cref="MaxLinesProperty"/> property
        /// should set an absolute (<see cref="FrameworkElement.Height"/>) instead of relative
        /// (<see cref="FrameworkElement.MaxHeight"/>) value for the element.
        /// </summary>
        public static void SetMaxLinesSetsAbsoluteHeight(DependencyObject element, bool value)
        {
            element.SetValue(MaxLinesSetsAbsoluteHeightProperty, value);
        }

        /// <summary>
        /// Gets a value indicating whether <see cref="MaxLinesProperty"/> property
        /// should set and absolute (<see cref="FrameworkElement.Height"/>) instead of relative
        /// (<see cref="FrameworkElement.MaxHeight"/>) value for the element.
        /// </summary>
        public static bool GetMaxLinesSetsAbsoluteHeight(DependencyObject element)
        {
            return (bool)element.GetValue(MaxLinesSetsAbsoluteHeightProperty);
        }

        /// <summary>
        /// Only TextBlock and AccessText take part. Turning the flag on reapplies the current line
        /// limit, so the fixed Height is written at once rather than on the next MaxLines change.
        /// </summary>
        private static void OnMaxLinesSetsAbsoluteHeight(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is TextBlock || d is AccessText))
                return;

            var textBlock = (FrameworkElement)d;
            if ((bool)e.NewValue)
                SetMaxHeight(textBlock, (int)textBlock.GetValue(MaxLinesProperty));
        }

        #endregion


        /// <summary>
        /// An explicit LineHeight wins unless it is NaN, which means automatic. Otherwise the
        /// height is derived from the font size and the family's line spacing. The 12 and 5
        /// fallbacks apply only when the element is neither a TextBlock nor an AccessText.
        /// </summary>
        private static double GetLineHeight(FrameworkElement text)
        {
            var tb = text as TextBlock;
            var atext = text as AccessText;

            var lineHeight = tb != null ? tb.LineHeight : atext?.LineHeight;
            if (lineHeight != null && !double.IsNaN((double) lineHeight))
                return (double) lineHeight;

            var fontSize = tb?.FontSize ?? atext?.FontSize ?? 12;
            var mode     = TextOptions.GetTextFormattingMode(text);
            var spacing  = tb?.FontFamily.LineSpacing ?? atext?.FontFamily.LineSpacing ?? 5;
            return GetLineHeight(mode, fontSize, spacing, text);
        }

        /// <summary>
        /// In Display mode the height is rounded to whole device pixels and then converted back to
        /// DIPs. For example, 12 × 1.2 × 1.25 scale = 18 px, which gives 14.4 DIP. Without a
        /// presentation source, or in Ideal mode, it is rounded to whole DIPs, so 14.4 becomes 14.
        /// </summary>
        public static double GetLineHeight(TextFormattingMode mode,
                                           double             emSize,
                                           double             lineSpacing,
                                           Visual             text)
        {
            if (mode == TextFormattingMode.Display)
            {
                var src = PresentationSource.FromVisual(text);
                if (src?.CompositionTarget != null)
                {
                    var m = src.CompositionTarget.TransformToDevice.M22;
                    return Math.Round(emSize * lineSpacing * m) / m;
                }
            }
            return Math.Round(emSize * lineSpacing);
        }

        #endregion

        #region LinesCount attached read-only property

        /// <summary>
        /// -1 means no line count has been measured yet. Only the MaxLines size handler writes this
        /// value, which is why the key stays private.
        /// </summary>
        private static readonly DependencyPropertyKey LinesCountPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly(
                nameof(LinesCountProperty).Replace("Property", ""),
                typeof (int),
                typeof (TextBlockServices),
                new PropertyMetadata(-1));

        /// <summary>
        /// Backing storage for LinesCount attached property
        /// </summary>
        public static readonly DependencyProperty LinesCountProperty =
            LinesCountPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets current number of lines in <see cref="TextBlock"/>.
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof (TextBlock))]
        public static int GetLinesCount(DependencyObject obj)
        {
            return (int) obj.GetValue(LinesCountProperty);
        }

        #endregion

        #region EnableAutoTooltip attached property

        /// <summary>
        /// Backing storage for EnableAutoTooltip attached property
        /// </summary>
        public static readonly DependencyProperty EnableAutoTooltipProperty =
            DependencyProperty.RegisterAttached(
                nameof(EnableAutoTooltipProperty).Replace("Property", ""),
                typeof (bool),
                typeof (TextBlockServices),
                new PropertyMetadata(false, OnEnableAutoTooltipChanged));

        /// <summary>
        /// Gets whether <see cref="TextBlock"/> is automatically assigned the <see cref="ToolTip"/>
        /// when its contents is trimmed.
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof (TextBlock))]
        public static bool GetEnableAutoTooltip(DependencyObject obj)
        {
            return (bool) obj.GetValue(EnableAutoTooltipProperty);
        }

        /// <summary>
        /// Sets whether <see cref="TextBlock"/> is automatically assigned the <see cref="ToolTip"/>
        /// when its contents is trimmed.
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof (TextBlock))]
        public static void SetEnableAutoTooltip(DependencyObject obj, bool value)
        {
            obj.SetValue(EnableAutoTooltipProperty, value);
        }

        #region TargetTooltipElement attached property

        /// <summary>
        /// Backing storage for TargetTooltipElement attached property
        /// </summary>
        public static readonly DependencyProperty TargetTooltipElementProperty =
            DependencyProperty.RegisterAttached(
                nameof(TargetTooltipElementProperty).Replace("Property", ""),
                typeof (FrameworkElement),
                typeof (TextBlockServices),
                new PropertyMetadata(null));

        /// <summary>
        /// Gets the element the <see cref="ToolTip"/> is anchored to.
        /// </summary>
        public static FrameworkElement GetTargetTooltipElement(DependencyObject obj)
        {
            return (FrameworkElement) obj.GetValue(TargetTooltipElementProperty);
        }

        /// <summary>
        /// Sets the element the <see cref="ToolTip"/> is anchored to.
        /// </summary>
        public static void SetTargetTooltipElement(DependencyObject obj, FrameworkElement value)
        {
            obj.SetValue(TargetTooltipElementProperty, value);
        }

        #endregion

        /// <summary>
        /// The binding makes the tooltip follow Text as it changes. A tooltip that is already
        /// assigned is kept as is, and only the trimming check is added.
        /// </summary>
        private static void OnEnableAutoTooltipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = (TextBlock) d;
            if (e.NewValue.Equals(true))
            {
                //Copy the Text property value to ToolTip by default
                //only if no tooltip has been assigned yet
                if (textBlock.ToolTip == null)
                    textBlock.SetBinding(FrameworkElement.ToolTipProperty, new Binding(nameof(textBlock.Text)) {Source = textBlock});

                textBlock.ToolTipOpening += OnTooltipOpening;
            }
        }

        /// <summary>
        /// The tooltip is shown only when the text does not fit. Marking the event handled
        /// suppresses it.
        /// </summary>
        private static void OnTooltipOpening(object sender, ToolTipEventArgs e)
        {
            var textBlock = (TextBlock) sender;

            bool isTextTrimmed;

            switch (textBlock.TextWrapping)
            {
                case TextWrapping.NoWrap:
                    var ft = new FormattedText(textBlock.Text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                        new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight,
                            textBlock.FontStretch),
                        textBlock.FontSize,
                        textBlock.Foreground, null, TextFormattingMode.Display, VisualTreeHelper.GetDpi(textBlock).PixelsPerDip);

                    // This allows 1 px of tolerance. With text 101.4 px wide, the rounded width is
                    // 102; at an ActualWidth of 101 the difference is exactly -1, which still
                    // counts as fitting.
                    isTextTrimmed = textBlock.ActualWidth - Math.Ceiling(ft.Width) < -1;
                    break;

                case TextWrapping.Wrap:
                    // The height limit is lifted temporarily so that Measure reports the full
                    // wrapped height at the current width. The saved value is then written back.
                    var th = textBlock.GetValue(FrameworkElement.MaxHeightProperty);
                    textBlock.MaxHeight = double.PositiveInfinity;
                    textBlock.Measure(new Size(textBlock.ActualWidth, double.PositiveInfinity));
                    var desiredHeight = textBlock.DesiredSize.Height;
                    // Margins are added because DesiredSize includes them and ActualHeight does
                    // not.
                    isTextTrimmed = textBlock.ActualHeight + textBlock.Margin.Top + textBlock.Margin.Bottom < desiredHeight;
                    textBlock.SetValue(FrameworkElement.MaxHeightProperty, th);
                    break;

                case TextWrapping.WrapWithOverflow:
                    //This seems to say that even WrapWithOverflow text might be partially trimmed, at least
                    //in the vertical direction. See: https://msdn.microsoft.com/en-us/library/system.windows.controls.textbox.textwrapping%28v=vs.110%29.aspx
                    throw new NotSupportedException("WrapWithOverflow is not supported scenario.");

                default:
                    throw new ArgumentException("Invalid TextWrapping value");
            }

            //Set the placement target of the tooltip
            ToolTipService.SetPlacementTarget(GetTargetTooltipElement(textBlock) ?? textBlock, textBlock);

            if (!isTextTrimmed)
                e.Handled = true; //Prevent the tooltip from opening
        }

        #endregion


        #region IsTextTrimmedTriggerEnabled

        /// <summary>
        /// Backing storage for IsTextTrimmedTriggerEnabled
        /// </summary>
        public static readonly DependencyProperty IsTextTrimmedTriggerEnabledProperty =
          DependencyProperty.RegisterAttached(
             nameof(IsTextTrimmedTriggerEnabledProperty).Replace("Property", ""),
               typeof(bool),
               typeof(TextBlockServices),
               new PropertyMetadata(false, IsTextTrimmedTriggerEnabledChanged));

        /// <summary>
        /// Gets whether <see cref="IsTextTrimmedProperty"/> is updated when size of the element changes.
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(TextBlock))]
        public static bool GetIsTextTrimmedTriggerEnabled(DependencyObject element)
        {
            return (bool)element.GetValue(IsTextTrimmedTriggerEnabledProperty);
        }

        /// <summary>
        /// Sets whether <see cref="IsTextTrimmedProperty"/> is updated when size of the element changes.
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(TextBlock))]
        public static void SetIsTextTrimmedTriggerEnabled(DependencyObject element, bool value)
        {
            element.SetValue(IsTextTrimmedTriggerEnabledProperty, value);
        }

        #endregion IsTextTrimmedTriggerEnabled


        #region TrimMargin

        /// <summary>
        /// Backing storage for TrimMargin property
        /// </summary>
        public static readonly DependencyProperty TrimMarginProperty =
           DependencyProperty.RegisterAttached(
              nameof(TrimMarginProperty).Replace("Property", ""),
                typeof(int),
                typeof(TextBlockServices),
                new PropertyMetadata(0));

        /// <summary>
        /// Backing storage for TextForTrimming property
        /// </summary>
        public static readonly DependencyProperty TextForTrimmingProperty =
           DependencyProperty.RegisterAttached(
              nameof(TextForTrimmingProperty).Replace("Property", ""),
                typeof(string),
                typeof(TextBlockServices),
                new PropertyMetadata(null));

        /// <summary>
        /// Gets how much core width of <see cref="TextBlock"/> is reduced during trim computations.
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(TextBlock))]
        public static int GetTrimMargin(DependencyObject element)
        {
            return (int)element.GetValue(TrimMarginProperty);
        }

        /// <summary>
        /// Sets how much core width of <see cref="TextBlock"/> is reduced during trim computations.
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(TextBlock))]
        public static void SetTrimMargin(DependencyObject element, int value)
        {
            element.SetValue(TrimMarginProperty, value);
        }

        public static void SetTextForTrimming(DependencyObject element, string value)
        {
            element.SetValue(TextForTrimmingProperty, value);
        }

        public static string GetTextForTrimming(DependencyObject element)
        {
            return (string)element.GetValue(TextForTrimmingProperty);
        }

        #endregion



        /// <summary>
        /// While enabled, IsTextTrimmed is recomputed on every size change. Disabling unhooks the
        /// handler, and the last value stays as it was.
        /// </summary>
        private static void IsTextTrimmedTriggerEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = (TextBlock)d;
            if (e.NewValue.Equals(true))
            {
                textBlock.SizeChanged += TrimmedTriggerTextBlockOnSizeChanged;
            }
            else
            {
                textBlock.SizeChanged -= TrimmedTriggerTextBlockOnSizeChanged;
            }

        }

        private static void TrimmedTriggerTextBlockOnSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            var textBlock = (TextBlock)sender;
            var isTextTrimmed = CalculateIsTextTrimmed(textBlock);

            textBlock.SetValue(IsTextTrimmedProperty, isTextTrimmed);
        }



        #region IsTextTrimmed

        /// <summary>
        /// Backing storage for IsTextTrimmed property
        /// </summary>
        public static readonly DependencyProperty IsTextTrimmedProperty =
           DependencyProperty.RegisterAttached(
              nameof(IsTextTrimmedProperty).Replace("Property", ""),
                typeof(bool),
                typeof(TextBlockServices),
                new PropertyMetadata(false));

        /// <summary>
        /// Gets whether core width of <see cref="TextBlock"/> is big enough to display the contents
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(TextBlock))]
        public static bool GetIsTextTrimmed(DependencyObject element)
        {
            return (bool)element.GetValue(IsTextTrimmedProperty);
        }

        /// <summary>
        /// Sets whether core width of <see cref="TextBlock"/> is big enough to display the contents
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(TextBlock))]
        public static void SetIsTextTrimmed(DependencyObject element, bool value)
        {
            element.SetValue(IsTextTrimmedProperty, value);
        }

        #endregion



        /// <summary>
        /// Calculates if <param name="textBlock"/> contents are trimmed no matter the size has been changed or not.
        /// </summary>
        public static bool CalculateIsTextTrimmed(TextBlock textBlock)
        {
            // The text measured is TextForTrimming when that is non-empty, otherwise Text. It is
            // measured on a single line against LinesCount × ActualWidth − TrimMargin. For
            // example, 2 lines × 100 px − 10 = 190 px, so a 200 px string counts as trimmed.
            var tf = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
            string textForRelcalculate = textBlock.GetValue(TextForTrimmingProperty) as string;
            var ft = new FormattedText(string.IsNullOrEmpty(textForRelcalculate) ? textBlock.Text : textForRelcalculate, Thread.CurrentThread.CurrentCulture, textBlock.FlowDirection, tf,
                 textBlock.FontSize, textBlock.Foreground, null, TextFormattingMode.Display, VisualTreeHelper.GetDpi(textBlock).PixelsPerDip);

            // LinesCount is -1 until the MaxLines handler has run, which makes the available width
            // negative. Any non-empty text then reports as trimmed.
            if ((((int)textBlock.GetValue(LinesCountProperty)) * textBlock.ActualWidth - (int)textBlock.GetValue(TrimMarginProperty)) >= ft.Width)
            {
                return false;
            }
            return true;

        }


        //attached property CopyTextCommand
        private static readonly ActionCommand OpenFileLocationCommand = new ActionCommand(CopyText);
        /// <summary>
        /// The default value is one command instance shared by every element.
        /// </summary>
        private static readonly DependencyPropertyKey CopyTextCommandPropertyKey = DependencyProperty.RegisterAttachedReadOnly(
            "CopyTextCommand",
            typeof(ICommand),
            typeof(TextBlockServices),
            new PropertyMetadata(OpenFileLocationCommand));

        public static readonly DependencyProperty CopyTextCommandProperty = CopyTextCommandPropertyKey.DependencyProperty;


        public static void SetCopyTextCommand(DependencyObject element, ICommand value)
        {
            element.SetValue(CopyTextCommandPropertyKey, value);
        }
        public static ICommand GetCopyTextCommand(DependencyObject element)
        {
            return (ICommand)element.GetValue(CopyTextCommandProperty);
        }
        /// <summary>
        /// Only string parameters are copied; anything else is ignored. One retry follows a 10 ms
        /// pause because another application may be holding the clipboard. A second failure is
        /// swallowed, and the copy is silently lost.
        /// </summary>
        private static void CopyText(object textObj)
        {

            var text = textObj as string;

            if (text == null) return;

            //На случай, если в буфере читается другое приложение.
            try
            {
                System.Windows.Clipboard.SetText(text);
            }
            catch
            {
                Thread.Sleep(10);

                try
                {

                    System.Windows.Clipboard.SetText(text);
                }
                catch
                {
                }
            }
        }

    }
}
