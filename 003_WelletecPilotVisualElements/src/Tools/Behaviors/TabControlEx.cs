/*
 * Two attached bool flags for tab controls that styles can read or set: IsExpanded defaults to
 * true and ShowExpandButton defaults to false. Neither has a change callback, so this class does
 * nothing when they change.
 */
using System.Windows;

namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    public class TabControlEx
    {
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.RegisterAttached("IsExpanded", typeof(bool),
                                                typeof(TabControlEx),
                                                new PropertyMetadata(true));

        /// <summary>
        /// The accessor parameter types differ: IsExpanded accepts any DependencyObject, but
        /// ShowExpandButton accepts only a UIElement, which limits the elements XAML can set it on.
        /// </summary>
        public static void SetIsExpanded(DependencyObject element,
                                         bool value)
        {
            element.SetValue(IsExpandedProperty, value);
        }

        public static bool GetIsExpanded(DependencyObject element)
        {
            return (bool)element.GetValue(IsExpandedProperty);
        }
        public static readonly DependencyProperty ShowExpandButtonProperty =
            DependencyProperty.RegisterAttached("ShowExpandButton", typeof(bool),
                                                typeof(TabControlEx),
                                                new PropertyMetadata(false));

        public static void SetShowExpandButton(UIElement element,
                                               bool value)
        {
            element.SetValue(ShowExpandButtonProperty, value);
        }

        public static bool GetShowExpandButton(UIElement element)
        {
            return (bool)element.GetValue(ShowExpandButtonProperty);
        }
    }
}
