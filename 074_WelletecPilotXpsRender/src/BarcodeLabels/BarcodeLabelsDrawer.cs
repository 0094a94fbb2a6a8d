using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Welletec.Pilot.XpsRender.BarcodeLabels
{
    /// <summary>
    /// Turns text label descriptions into TextBlocks and back into their stored form.
    /// </summary>
    public class BarcodeLabelsDrawer
    {
        /// <summary>
        /// The labels' TextBlock elements under one TextBlocks root, the form TextLabelList reads;
        /// no labels give an empty string.
        /// </summary>
        public static string TextLabelListToString(TextLabelList textLabels)
        {
            if (textLabels == null || textLabels.Count == 0)
                return string.Empty;

            var result = new StringBuilder("<TextBlocks>");
            foreach (var textLabel in textLabels.Where(label => label != null))
                result.Append(textLabel.TextLabelXElement.ToString());
            result.Append("</TextBlocks>");
            return result.ToString();
        }

        /// <summary>
        /// A TextBlock showing the label's text with its font, wrapping, alignment and size (the
        /// offsets, stored in millimetres, are placed by the caller).
        /// </summary>
        public static TextBlock DrawTextBlock(TextLabel textLabel)
        {
            var textBlock = new TextBlock
            {
                Text = string.IsNullOrEmpty(textLabel.Value) ? textLabel.Text : textLabel.Value,
                TextWrapping = textLabel.TextWrapping,
                TextAlignment = textLabel.TextAlignment,
                HorizontalAlignment = textLabel.HorizontalAlignment,
                VerticalAlignment = textLabel.VerticalAlignment
            };
            if (textLabel.FontFamily != null)
                textBlock.FontFamily = textLabel.FontFamily;
            if (textLabel.FontSize > 0)
                textBlock.FontSize = textLabel.FontSize;
            if (textLabel.Width > 0)
                textBlock.Width = textLabel.Width;
            if (textLabel.Height > 0)
                textBlock.Height = textLabel.Height;
            return textBlock;
        }

        /// <summary>
        /// The size the text takes in the TextBlock's font; a set width wraps it when the block wraps.
        /// </summary>
        public static Size MeasureTextblock(TextBlock textBlock, string text)
        {
            var formattedText = new FormattedText(text ?? string.Empty, CultureInfo.CurrentCulture, textBlock.FlowDirection,
                new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch),
                textBlock.FontSize, Brushes.Black, 1.0);
            if (textBlock.TextWrapping != TextWrapping.NoWrap && !double.IsNaN(textBlock.Width) && textBlock.Width > 0)
                formattedText.MaxTextWidth = textBlock.Width;
            return new Size(formattedText.WidthIncludingTrailingWhitespace, formattedText.Height);
        }
    }
}
