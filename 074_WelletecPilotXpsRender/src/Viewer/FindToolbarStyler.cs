/*
 * Restyles the find toolbar inside a DocumentViewerEx's host control to match the application
 * theme resources. It finds named template parts by walking the host's children with LayoutHelper,
 * clears their default backgrounds and hides the overflow toggle. It then swaps in themed styles,
 * brushes and icons. Every part is looked up by name among the host's children, so the toolbar
 * template must already be applied. A null host or a missing tool bar panel ends it early.
 */
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Welletec.Pilot.XpsRender.Viewer
{
    internal static class FindToolbarStyler
    {
        public static void Stylize(DocumentViewerEx viewer, ContentControl findToolBarHost)
        {
            if (findToolBarHost == null)
                return;

            // The `as` casts give null if either resource is missing or is not a SolidColorBrush,
            // and that null is then assigned to the border.
            var normalBgBrush = Application.Current.Resources["NormalBackground"] as SolidColorBrush;
            var normalBorderBrush = Application.Current.Resources["BorderNormalBrush"] as SolidColorBrush;

            var panel = LayoutHelper.FindChildByName<ToolBarPanel>(findToolBarHost, "PART_ToolBarPanel");
            // Only a null host or a missing panel stops the method early; the lookups after this
            // use their results directly, so each named part is expected to exist.
            if (panel == null)
                return;
            panel.Background = null;

            var findControl = LayoutHelper.FindChildByName<Control>(findToolBarHost, "FindToolbar");
            findControl.Background = null;

            var overflowButton = LayoutHelper.FindChildByName<ToggleButton>(findToolBarHost, "OverflowButton");
            overflowButton.Visibility = Visibility.Collapsed;

            var findBorder = LayoutHelper.FindChildByName<Border>(panel, "FindTextBoxBorder");
            findBorder.BorderBrush = normalBorderBrush;
            findBorder.Background = normalBgBrush;

            var findLabel = LayoutHelper.FindChildByName<Label>(findToolBarHost, "FindTextLabel");

            var findTextBox = LayoutHelper.FindChildByName<TextBox>(findToolBarHost, "FindTextBox");

            var textBoxStyle = Application.Current.Resources[typeof(TextBox)] as Style;

            findTextBox.Style = textBoxStyle;

            // Zero thickness leaves the surrounding FindTextBoxBorder to draw the frame with the
            // brushes set above.
            findTextBox.BorderThickness = new Thickness(0);

            // The label's text becomes the text box hint, so the label's Content must be non-null
            // for ToString.
            findTextBox.SetValue(TextBoxHintMessageBehavior.HintMessageProperty, findLabel.Content.ToString());

            // FindResource searches from the viewer up through its ancestors to the application
            // resources, and throws if the key is not found.
            var toolButtonStyle = viewer.FindResource("FindToolButtonStyle") as Style;
            var findPreviousButton = LayoutHelper.FindChildByName<Button>(findToolBarHost, "FindPreviousButton");
            findPreviousButton.Style = toolButtonStyle;

            findPreviousButton.Content = new Image
            {
                Source = Icons.Instance.FindPreviousIcon
            };

            var findNextButton = LayoutHelper.FindChildByName<Button>(findToolBarHost, "FindNextButton");
            findNextButton.Style = toolButtonStyle;
            findNextButton.Content = new Image
            {
                Source = Icons.Instance.FindNextIcon
            };

            var optionsMenuItem = LayoutHelper.FindChildByName<MenuItem>(findToolBarHost, "OptionsMenuItem");
            var optionsMenuItemStyle = viewer.FindResource("OptionsMenuItemStyle") as Style;
            optionsMenuItem.Style = optionsMenuItemStyle;
        }
    }
}
