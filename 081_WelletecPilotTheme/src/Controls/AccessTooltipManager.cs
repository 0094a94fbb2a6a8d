/*
 * Shows a ToolbarButton's access key as a tooltip while the attached ShowAccessTooltip property is
 * true, and closes that tooltip when the property turns false. The change callback takes the
 * button's string Content, or its command's Caption when Content is not a string. It finds the
 * first single underscore marker and shows the next character in lower case. Targets that are not
 * ToolbarButtons, and text without a marker, are left untouched.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Welletec.Pilot.Theme.Tools.Converters;

namespace Welletec.Pilot.Theme.Controls
{
    public class AccessTooltipManager
    {
        public static readonly DependencyProperty ShowAccessTooltipProperty =
            DependencyProperty.RegisterAttached("ShowAccessTooltip", typeof(bool), typeof(AccessTooltipManager),
                new PropertyMetadata(false, ShowAccessTooltip));

        public static void SetShowAccessTooltip(DependencyObject element, bool value)
        {
            element.SetValue(ShowAccessTooltipProperty, value);
        }

        public static bool GetShowAccessTooltip(DependencyObject element)
        {
            return (bool)element.GetValue(ShowAccessTooltipProperty);
        }

        private static void ShowAccessTooltip(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var button = sender as ToolbarButton;
            if (button == null)
                return;

            if ((bool)e.NewValue)
            {
                var access = GetAccessKey(button);
                if (access == null)
                    return;
                // An existing ToolTip object is reused and its Content overwritten; any other
                // ToolTip value, such as a plain string, is replaced by a new ToolTip.
                var tooltip = button.ToolTip as ToolTip ?? new ToolTip();
                tooltip.Content = access;
                tooltip.Placement = PlacementMode.Center;
                // Center placement plus half the button's height puts the tooltip's centre on the
                // button's bottom edge.
                tooltip.VerticalOffset = button.ActualHeight / 2.0;
                tooltip.PlacementTarget = button;
                button.ToolTip = tooltip;
                tooltip.IsOpen = true;
            }
            else
            {
                var tooltip = button.ToolTip as ToolTip;
                if (tooltip != null)
                    tooltip.IsOpen = false;
            }
        }

        private static string GetAccessKey(Button button)
        {
            var content = button.Content as string;
            if (content == null)
            {
                content = (button.Command as IDelegateCommandBase)?.Caption;
                if (content == null)
                    return null;
            }

            var index = FindAccessKeyMarker(content);
            if (index == -1)
                return null;
            return content[index + 1].ToString().ToLowerInvariant();
        }

        private static int FindAccessKeyMarker(string text)
        {
            const char Marker = '_';
            var textLength = text.Length;
            // A doubled underscore is an escape, so a marker followed by another marker makes the
            // scan skip both. Example: "Save__As_File" finds 4, sees '_' at 5 and resumes at 6,
            // then finds 8 followed by 'F' and returns 8, so the key is "f". A trailing underscore
            // yields -1.
            for (int i = 0; i < textLength;)
            {
                var foundIndex = text.IndexOf(Marker, i);
                if (foundIndex == -1)
                    break;
                if (foundIndex + 1 < textLength &&
                    text[foundIndex + 1] != Marker)
                    return foundIndex;
                i = foundIndex + 2;
            }
            return -1;
        }
    }
}
