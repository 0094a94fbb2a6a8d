/*
 * Defines four attached string properties, Close, Collapse, Restore and Maximize, that can be set
 * on any DependencyObject and read back through the matching static Get and Set methods. Each is
 * registered with a null default and no change callback, so storing a value has no side effect
 * here, and an element without a value reads null.
 */
namespace Welletec.Pilot.Theme.Controls.Windows.Tools
{
    using System.Windows;

    public class WindowLocalization
    {
        /// <summary>
        /// Registered without the inherits option, so a child element does not pick up a value set
        /// on its parent.
        /// </summary>
        public static readonly DependencyProperty CloseProperty =
            DependencyProperty.RegisterAttached(
                "Close",
                typeof(string),
                typeof(WindowLocalization),
                new PropertyMetadata(null));

        public static void SetClose(DependencyObject element, string value)
        {
            element.SetValue(CloseProperty, value);
        }

        public static string GetClose(DependencyObject element)
        {
            return (string)element.GetValue(CloseProperty);
        }

        /// <summary>
        /// Same pattern as Close, stored under the name Collapse.
        /// </summary>
        public static readonly DependencyProperty CollapseProperty =
            DependencyProperty.RegisterAttached(
                "Collapse",
                typeof(string),
                typeof(WindowLocalization),
                new PropertyMetadata(null));

        public static void SetCollapse(DependencyObject element, string value)
        {
            element.SetValue(CollapseProperty, value);
        }

        public static string GetCollapse(DependencyObject element)
        {
            return (string)element.GetValue(CollapseProperty);
        }

        /// <summary>
        /// Same pattern as Close, stored under the name Restore.
        /// </summary>
        public static readonly DependencyProperty RestoreProperty =
            DependencyProperty.RegisterAttached(
                "Restore",
                typeof(string),
                typeof(WindowLocalization),
                new PropertyMetadata(null));

        public static void SetRestore(DependencyObject element, string value)
        {
            element.SetValue(RestoreProperty, value);
        }

        public static string GetRestore(DependencyObject element)
        {
            return (string)element.GetValue(RestoreProperty);
        }

        /// <summary>
        /// Same pattern as Close, stored under the name Maximize.
        /// </summary>
        public static readonly DependencyProperty MaximizeProperty =
            DependencyProperty.RegisterAttached(
                "Maximize",
                typeof(string),
                typeof(WindowLocalization),
                new PropertyMetadata(null));

        public static void SetMaximize(DependencyObject element, string value)
        {
            element.SetValue(MaximizeProperty, value);
        }

        public static string GetMaximize(DependencyObject element)
        {
            return (string)element.GetValue(MaximizeProperty);
        }
    }
}
