/*
 * Attached properties that limit a RichTextBox to a number of text lines and report whether its
 * text overflows. Setting MaxLines caps MaxHeight at MaxLines times an estimated line height and
 * hooks SizeChanged. That handler recomputes the visible line count into the read-only LinesCount
 * and sets the expander flag. Enabling IsTextTrimmedTriggerEnabled hooks a second SizeChanged
 * handler, which measures the document's plain text and compares it with LinesCount rows of the
 * box's width minus TrimMargin. The trimmed check reads LinesCount, and only the MaxLines handler
 * writes it, so that value stays at its default of -1 until the MaxLines handler has run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Welletec.Pilot.Theme.Tools
{
     public static class RichTextBoxServices
     {
          #region MaxLines
          /// <summary>
          /// The default of int.MaxValue means no limit. AffectsMeasure makes a change re-measure
          /// the element the value is set on, which can in turn raise SizeChanged.
          /// </summary>
          public static readonly DependencyProperty MaxLinesProperty =
               DependencyProperty.RegisterAttached("MaxLines", typeof(int), typeof(RichTextBoxServices),
                                                  new FrameworkPropertyMetadata(int.MaxValue,
                                                                                FrameworkPropertyMetadataOptions.
                                                                                     AffectsMeasure,
                                                                                OnMaxLinesChanged));


          /// <summary>
          /// Use this AttachedProperty to set MaxLines to whatever RichTextBox you like!
          /// </summary>
          [AttachedPropertyBrowsableForType(typeof(RichTextBox))]
          public static int GetMaxLines(DependencyObject obj)
          {
               return (int)obj.GetValue(MaxLinesProperty);
          }
          [AttachedPropertyBrowsableForType(typeof(RichTextBox))]
          public static void SetMaxLines(DependencyObject obj, int value)
          {
               obj.SetValue(MaxLinesProperty, value);
          }

          /// <summary>
          /// Runs on each change of MaxLines. The cast accepts any FrameworkElement, so when the
          /// element is not a RichTextBox the line height falls back to fixed defaults.
          /// </summary>
          private static void OnMaxLinesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
          {
               var richTextBox = (FrameworkElement)d;
               if (e.NewValue == DependencyProperty.UnsetValue && e.NewValue.Equals(int.MaxValue))
               {
                    richTextBox.SizeChanged -= OnRichTextBoxSizeChanged_MaxLinesHandler;
               }
               else
               {
                    if ((e.OldValue == DependencyProperty.UnsetValue) || e.OldValue.Equals(int.MaxValue))
                    {
                         // we need to subscribe to SizeChanged event only
                         // if previos value of MaxLines == UnsetValue or int.MaxValue
                         richTextBox.SizeChanged += OnRichTextBoxSizeChanged_MaxLinesHandler;
                    }

                    // MaxHeight is written only here, from the line height at the moment of the
                    // change. For example, MaxLines 3 with a line height of 16 gives MaxHeight 48.
                    // A later font change does not recompute it.
                    SetMaxHeight(richTextBox, (int)e.NewValue);
               }
          }

          /// <summary>
          /// Recomputes the visible line count after every resize and stores it in LinesCount,
          /// which the trimmed check also reads.
          /// </summary>
          private static void OnRichTextBoxSizeChanged_MaxLinesHandler(object sender, SizeChangedEventArgs e)
          {
               var richTextBox = (FrameworkElement)sender;
               double lineHeight = GetLineHeight(richTextBox);
               // Rounding up counts a partly visible line: an ActualHeight of 50 over a line
               // height of 16 is 3.125, which gives 4.
               int newLinesCount = Convert.ToInt32(Math.Ceiling(richTextBox.ActualHeight / lineHeight));
               int maxLines = GetMaxLines(richTextBox);

               richTextBox.SetValue(LinesCountPropertyKey, newLinesCount);
               // The flag is true once the count reaches MaxLines, or whenever MaxLines is 1000 or
               // more. MaxHeight is MaxLines times the same line height, so a box grown to its cap
               // (48 over 16) gives exactly MaxLines lines and sets the flag.
               richTextBox.SetValue(IsNeedToShowExpanderProperty, (newLinesCount >= maxLines) || (maxLines >= 1000));
          }

          private static void SetMaxHeight(FrameworkElement richTextBox, int maxLines)
          {
               var lineHeight = GetLineHeight(richTextBox);
               richTextBox.MaxHeight = maxLines * lineHeight;
          }

          /// <summary>
          /// Reads the font size and the font family's line spacing from a RichTextBox. Any other
          /// element gets 12 and 5, which in the default Ideal mode gives floor(60) = 60.
          /// </summary>
          private static double GetLineHeight(FrameworkElement text)
          {
               var rt = text as RichTextBox;
               double fontSize = rt?.FontSize ?? 12;
               var mode = TextOptions.GetTextFormattingMode(text);
               var spacing = rt?.FontFamily.LineSpacing ?? 5;
               return GetLineHeight(mode, fontSize, spacing, text);
          }

          /// <param name="mode">default formatting mode TextOptions.GetTextFormattingMode(this RichTextBox)</param>
          /// <param name="emSize">default font size TextBox.FontSize</param>
          /// <param name="lineSpacing">default font lineSpacing TextBox.FontFamily.LineSpacing </param>
          /// <param name="text">your text</param>
          public static double GetLineHeight(TextFormattingMode mode, double emSize, double lineSpacing, Visual text)
          {
               // Display mode snaps the height to whole device pixels using the vertical scale M22
               // of the device transform, then converts it back to device-independent units. For
               // example, size 14, spacing 1.2 and M22 1.25 give floor(21) / 1.25 = 16.8.
               if (mode == TextFormattingMode.Display)
               {
                    PresentationSource source = PresentationSource.FromVisual(text);
                    if (source?.CompositionTarget != null)
                    {
                         var matrix = source.CompositionTarget.TransformToDevice.M22;
                         return Math.Floor((emSize * lineSpacing * matrix)) / matrix;
                    }
               }
               // Used in Ideal mode, or when the visual has no presentation source yet: size 14
               // with spacing 1.2 gives floor(16.8) = 16.
               return Math.Floor((emSize * lineSpacing));
          }
          #endregion

          #region LinesCount
          /// <summary>
          /// This property is read-only outside this class, which writes it through the private
          /// key. Its default of -1 stays until the MaxLines SizeChanged handler first runs.
          /// </summary>
          private static readonly DependencyPropertyKey LinesCountPropertyKey =
               DependencyProperty.RegisterAttachedReadOnly("LinesCount", typeof(int), typeof(RichTextBox),
                                                           new PropertyMetadata(-1));
          public static readonly DependencyProperty LinesCountProperty = LinesCountPropertyKey.DependencyProperty;

          [AttachedPropertyBrowsableForType(typeof(RichTextBox))]
          public static int GetLinesCount(DependencyObject obj)
          {
               return (int)obj.GetValue(LinesCountProperty);
          }
          #endregion

          /// <summary>
          /// Флаг показывает что в RichTextBox отображается больше чем RichTextBoxServices.MaxLinesProperty строк 
          /// и нужно показывать кнопку разворачивания
          /// </summary>
          public static readonly DependencyProperty IsNeedToShowExpanderProperty =
              DependencyProperty.RegisterAttached("IsNeedToShowExpander", typeof(bool), typeof(RichTextBoxServices),
                                                  new PropertyMetadata(false));

          [AttachedPropertyBrowsableForType(typeof(RichTextBox))]
          public static Boolean GetIsNeedToShowExpander(DependencyObject element)
          {
               return (Boolean)element.GetValue(IsNeedToShowExpanderProperty);
          }

          [AttachedPropertyBrowsableForType(typeof(RichTextBox))]
          public static void SetIsNeedToShowExpander(DependencyObject element, Boolean value)
          {
               element.SetValue(IsNeedToShowExpanderProperty, value);
          }

          /// <summary>
          /// When true, a SizeChanged handler keeps IsTextTrimmed up to date. Setting it on
          /// anything other than a RichTextBox fails at the cast in the change callback.
          /// </summary>
          public static readonly DependencyProperty IsTextTrimmedTriggerEnabledProperty =
            DependencyProperty.RegisterAttached("IsTextTrimmedTriggerEnabled", typeof(bool), typeof(RichTextBoxServices),
                                                new PropertyMetadata(false, IsTextTrimmedTriggerEnabledChanged));

          [AttachedPropertyBrowsableForType(typeof(RichTextBox))]
          public static bool GetIsTextTrimmedTriggerEnabled(DependencyObject element)
          {
               return (Boolean)element.GetValue(IsTextTrimmedTriggerEnabledProperty);
          }

          [AttachedPropertyBrowsableForType(typeof(RichTextBox))]
          public static void SetIsTextTrimmedTriggerEnabled(DependencyObject element, Boolean value)
          {
               element.SetValue(IsTextTrimmedTriggerEnabledProperty, value);
          }

          /// <summary>
          /// A width, in the same units as ActualWidth, that is subtracted from the total available
          /// line width before it is compared with the text width. The default is 0.
          /// </summary>
          public static readonly DependencyProperty TrimMarginProperty =
            DependencyProperty.RegisterAttached("TrimMargin", typeof(int), typeof(RichTextBoxServices),
                                                new PropertyMetadata(0));

          [AttachedPropertyBrowsableForType(typeof(RichTextBox))]
          public static int GetTrimMargin(DependencyObject element)
          {
               return (int)element.GetValue(TrimMarginProperty);
          }

          [AttachedPropertyBrowsableForType(typeof(RichTextBox))]
          public static void SetTrimMargin(DependencyObject element, int value)
          {
               element.SetValue(TrimMarginProperty, value);
          }

          private static void IsTextTrimmedTriggerEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
          {
               var richTextBox = (RichTextBox)d;

               // The callback fires only when the value actually changes. Each subscription is
               // therefore matched by at most one removal, and setting true twice does not add the
               // handler twice.
               if (e.NewValue.Equals(true)) richTextBox.SizeChanged += TrimmedTriggerRichTextBoxOnSizeChanged;
               else richTextBox.SizeChanged -= TrimmedTriggerRichTextBoxOnSizeChanged;
          }
          /// <summary>
          /// IsTextTrimmed is recomputed only on resize, so text edits that do not change the box's
          /// size leave it unchanged.
          /// </summary>
          private static void TrimmedTriggerRichTextBoxOnSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
          {
               var richTextBox = (RichTextBox)sender;
               var isTextTrimmed = CalculateIsTextTrimmed(richTextBox);
               richTextBox.SetValue(IsTextTrimmedProperty, isTextTrimmed);
          }

          // holds the dependency property which represents whether the text is clipped
          public static readonly DependencyProperty IsTextTrimmedProperty =
              DependencyProperty.RegisterAttached("IsTextTrimmed", typeof(bool), typeof(RichTextBoxServices),
                                              new PropertyMetadata(false));
          [AttachedPropertyBrowsableForType(typeof(RichTextBox))]
          public static bool GetIsTextTrimmed(DependencyObject element)
          {
               return (bool)element.GetValue(IsTextTrimmedProperty);
          }

          [AttachedPropertyBrowsableForType(typeof(RichTextBox))]
          public static void SetIsTextTrimmed(DependencyObject element, bool value)
          {
               element.SetValue(IsTextTrimmedProperty, value);
          }

          // calculates whether the text is currently trimmed
          private static bool CalculateIsTextTrimmed(RichTextBox richTextBox)
          {

               var typeface = new Typeface(
                    richTextBox.FontFamily,
                    richTextBox.FontStyle,
                    richTextBox.FontWeight,
                    richTextBox.FontStretch);
               // Measures the document's plain text with the box's font, flow direction and DPI,
               // and with no wrap width set. Width is therefore the width of its longest unwrapped
               // line.
               var formattedTextLen = new FormattedText(
                       new System.Windows.Documents.TextRange(richTextBox.Document.ContentStart
                                                         , richTextBox.Document.ContentEnd).Text,
                       System.Threading.Thread.CurrentThread.CurrentCulture,
                       richTextBox.FlowDirection,
                       typeface,
                       richTextBox.FontSize,
                       richTextBox.Foreground,
                       null,
                       TextFormattingMode.Display,
                       VisualTreeHelper.GetDpi(richTextBox).PixelsPerDip);


               // The text counts as not trimmed when LinesCount rows of the box's width, less
               // TrimMargin, are at least the measured width. For example, 3 × 200 − 20 = 580, so
               // text 600 wide is trimmed and text 560 wide is not.
               if (((int)richTextBox.GetValue(LinesCountProperty) * richTextBox.ActualWidth)
                    - (int)richTextBox.GetValue(TrimMarginProperty) >= formattedTextLen.Width)
               {
                    return false;
               }

               return true;
          }
     }
}
