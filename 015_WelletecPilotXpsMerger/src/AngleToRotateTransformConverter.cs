/*
 * Turns an integer index bound from a view into a RotateTransform whose angle comes from
 * XpsRotator.Rotations, wrapping indexes that fall outside the table.
 */
using System;
using System.Globalization;
using System.Windows.Media;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsMerger
{
    internal class AngleToRotateTransformConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-int values count as index 0. A negative index wraps to the last entry, and an
            // index past the end wraps to the first.
            int angle = value is int ? (int) value : 0;

            if (angle < 0)
            {
                angle = XpsRotator.Rotations.Length - 1;
            }

            if (angle >= XpsRotator.Rotations.Length)
            {
                angle = 0;
            }

            return new RotateTransform(XpsRotator.Rotations[angle]);
        }
    }
}
