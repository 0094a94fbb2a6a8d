/*
 * Pairs a WPF TextBlock with floating, hide-if-empty and page-range settings, all held in public
 * fields that the constructor fills.
 */
using System.Windows.Controls;

namespace Welletec.Pilot.XpsRender.BarcodeLabels
{    
    public class TextLabelTextBlock
    {
        public TextBlock TextBlock;
        public bool Floating;
        public bool HideIfEmptyValue;
        public string PageRange;
        /// <summary>
        /// Copies each argument as given, without checks, so null values are kept.
        /// </summary>
        public TextLabelTextBlock(
            TextBlock textBlock, 
            bool floating, 
            bool hideIfEmptyValue,
            string pageRange
            )
        {
            TextBlock = textBlock;
            Floating = floating;
            HideIfEmptyValue = hideIfEmptyValue;
            PageRange = pageRange;
        }
    }
}
