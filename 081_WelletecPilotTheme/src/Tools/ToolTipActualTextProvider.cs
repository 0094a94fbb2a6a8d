/*
 * When a ToolTip's attached Enable value changes, the ToolTip is searched, after it has loaded,
 * for the first AccessText returned by FindChildrenByType, and that element's AccessKey is written
 * as a string into the ActualToolTipAccessKey attached property. An empty string is stored when no
 * AccessText is found. Styles or triggers can then read ActualToolTipAccessKey instead of
 * inspecting the template themselves. The lookup runs once for each change of Enable.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Theme.Tools
{
    /// <summary>
    /// To know where should be ToolTip placed we need to know
    /// if ToolTip' content contains access key in its content
    /// such as 'Готово _1' or '_Не готово'.
    /// This class provides a way to fetch actual ToolTip's content.
    /// </summary>
    internal class ToolTipActualTextProvider
    {
        public static readonly DependencyProperty EnableProperty =
            DependencyProperty.RegisterAttached("Enable",
                typeof (bool),
                typeof (ToolTipActualTextProvider),
                new PropertyMetadata(false, Enable));

        public static readonly DependencyProperty ActualToolTipAccessKeyProperty =
            DependencyProperty.RegisterAttached("ActualToolTipAccessKey",
                typeof (string),
                typeof (ToolTipActualTextProvider),
                new PropertyMetadata(null));

        public static void SetEnable(DependencyObject element, bool value)
        {
            element.SetValue(EnableProperty, value);
        }

        public static bool GetEnable(DependencyObject element)
        {
            return (bool) element.GetValue(EnableProperty);
        }

        public static void SetActualToolTipAccessKey(DependencyObject element, string value)
        {
            element.SetValue(ActualToolTipAccessKeyProperty, value);
        }

        public static string GetActualToolTipAccessKey(DependencyObject element)
        {
            return (string) element.GetValue(ActualToolTipAccessKeyProperty);
        }

        /// <summary>
        /// Runs on any change of Enable, not only when it is set to true. The cast means the
        /// property may only be attached to a ToolTip, or an InvalidCastException is thrown.
        /// </summary>
        private static void Enable(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var toolTip = (ToolTip) sender;
            // Before Loaded the template and its AccessText may not exist yet, so the search waits
            // for the Loaded event.
            if (toolTip.IsLoaded)
            {
                FetchActualToolTipText(toolTip);
                return;
            }
            toolTip.Loaded += ToolTipLoaded;
        }

        private static void ToolTipLoaded(object sender, RoutedEventArgs e)
        {
            var toolTip = (ToolTip) sender;
            // The handler removes itself so a later reload of the same ToolTip does not overwrite
            // the stored key again.
            toolTip.Loaded -= ToolTipLoaded;

            FetchActualToolTipText(toolTip);
        }

        /// <summary>
        /// The result is stored through SetValue on the ToolTip itself, so bindings on
        /// ActualToolTipAccessKey update when the value differs from the previous one.
        /// </summary>
        private static void FetchActualToolTipText(FrameworkElement toolTip)
        {
            var textBlock = toolTip.FindChildrenByType<AccessText>().FirstOrDefault();
            var accessKey = textBlock != null
                ? textBlock.AccessKey.ToString()
                : string.Empty;

            toolTip.SetValue(ActualToolTipAccessKeyProperty, accessKey);
        }
    }
}
