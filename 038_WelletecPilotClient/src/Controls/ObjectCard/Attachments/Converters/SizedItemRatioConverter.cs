using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.AttachmentsItems.ExternalFiles;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Converters
{
    /// <summary>
    /// Сравнивает соотношение сторон двух элементов.
    /// Если сравниваемый элемент шире, чем текущий, меняет его ширину по этому соотношению, при этом, если новая ширина меньше минимальной
    /// возвращает минимальную ширину и соответственно меняет высоту текущего элемента
    /// </summary>
    public class SizedItemRatioConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Expected values: available width, the sized item, its margin, its minimum width.
            var availableWidth = System.Convert.ToDouble(values[0]);
            var sizedItem = values[1] as ExternalFileAttachmentBase;

            // Returns a zero height when the bound item is not an external file attachment.
            if (sizedItem == null)
                return 0.0;

            var itemMargin = (Thickness) values[2];
            var itemMinWidth = (double) values[3];

            availableWidth = availableWidth - itemMargin.Left - itemMargin.Right;

            // A zero Height gives an infinite or NaN ratio.
            double initialRatio = (double)sizedItem.Width / (double)sizedItem.Height;

            // The result is a height. Example: item 800x400, ratio 2, available 420 after margins,
            // min 100 gives 420 / 2 = 210. It is never more than the item's own height, so
            // previews are never upscaled.
            return Math.Min(Math.Max(Math.Min(sizedItem.Width, availableWidth), itemMinWidth) / initialRatio, sizedItem.Height);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
