/*
 * Turns a zero-based page index into a one-based header through the PageStringFormat resource, so
 * index 0 is shown as page 1.
 */
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Properties;
using System;
using System.Globalization;

namespace Welletec.Pilot.XpsRender.Search
{
    class PageGroupHeaderConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-int value throws on this unboxing cast.
            int pageIndex = (int)value;
            return string.Format(Resources.PageStringFormat, pageIndex + 1);
        }
    }
}
