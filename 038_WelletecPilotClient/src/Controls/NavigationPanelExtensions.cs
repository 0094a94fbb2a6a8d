/*
 * Declares an attached, inheritable property that lets elements pass extra navigation content down
 * the element tree, read and written through the Get/Set pair.
 */
using System.Windows;

namespace Welletec.Pilot.Client.Controls
{
    public static class NavigationPanelExtensions
    {
        /// <summary>
        /// Declared as object with a default of false; with Inherits, descendants see an ancestor's
        /// value unless they set their own.
        /// </summary>
        public static readonly DependencyProperty AdditionalNavigationContentProperty =
            DependencyProperty.RegisterAttached( "AdditionalNavigationContent",
                                                typeof(object),
                                                typeof(NavigationPanelExtensions),
                                                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        public static object GetAdditionalNavigationContent(DependencyObject obj)
        {
            return obj.GetValue(AdditionalNavigationContentProperty);
        }

        public static void SetAdditionalNavigationContent(DependencyObject obj, object value)
        {
            obj.SetValue(AdditionalNavigationContentProperty, value);
        }
    }
}
