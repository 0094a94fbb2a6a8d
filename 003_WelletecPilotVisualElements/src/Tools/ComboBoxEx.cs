/*
 * An attached IsLoading flag, defaulting to false, that a ComboBox style can bind to; setting it
 * runs no code here.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.VisualElements.Tools
{
    public static class ComboBoxEx
    {
        public static readonly DependencyProperty IsLoadingProperty = DependencyProperty.RegisterAttached("IsLoading", typeof(Boolean), typeof(ComboBoxEx), new PropertyMetadata(false));

        public static bool GetIsLoading(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsLoadingProperty);
        }

        public static void SetIsLoading(DependencyObject obj, bool value)
        {
            obj.SetValue(IsLoadingProperty, value);
        }
    }
}
