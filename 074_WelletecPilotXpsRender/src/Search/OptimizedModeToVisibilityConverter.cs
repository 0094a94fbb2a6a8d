/*
 * Converts a RenderMode value into Visibility, showing the element only in Turbo mode, or only
 * outside Turbo when IsInverted is set.
 */
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Viewer;
using System;
using System.Globalization;
using System.Windows;

namespace Welletec.Pilot.XpsRender.Search
{
    class OptimizedModeToVisibilityConverter : BaseValueConverter
    {
        public bool IsInverted { get; set; }

        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value compares unequal to Turbo and so counts as not Turbo.
            bool isVisible = (RenderMode?)value == RenderMode.Turbo;
            if (IsInverted)
                isVisible = !isVisible;
            return isVisible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
