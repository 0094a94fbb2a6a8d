/*
 * Defines an attached boolean property that moves keyboard focus onto the element carrying it
 * whenever the value changes to false; the callback casts the target to UIElement, so it must be
 * attached to one.
 */
using System.Windows;

namespace Welletec.Pilot.XpsRender.Search
{
    class FocusSearchEditorBehavior
    {
        public static readonly DependencyProperty IsSearchResultsModeProperty =
            DependencyProperty.RegisterAttached(
              "IsSearchResultsMode",
              typeof(bool),
              typeof(FocusSearchEditorBehavior),
              new PropertyMetadata(false, IsSearchResultsModeChanged));


        private static void IsSearchResultsModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The default is false, so setting false on an untouched element raises no change, and
            // focus happens only when leaving true.
            if ((bool?)e.NewValue == false)
            {
                ((UIElement)d).Focus();
            }
        }

        public static void SetIsSearchResultsMode(DependencyObject element, bool value)
        {
            element.SetValue(IsSearchResultsModeProperty, value);
        }
        public static bool GetIsSearchResultsMode(DependencyObject element)
        {
            return (bool)element.GetValue(IsSearchResultsModeProperty);
        }
    }
}
