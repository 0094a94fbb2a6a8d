/*
 * Lists twenty style names as enum members.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Welletec.Pilot.VisualElements.Themes
{
    /// <summary>
    /// Values follow declaration order from zero. Inserting or reordering members renumbers every
    /// later member, so anything that stores the number depends on this order.
    /// </summary>
    public enum StyleNames
    {
        ButtonEditButtonStyle,
        TextButtonStyle,
        InplaceTextBoxStyle,
        DialogTitleStyle,
        DialogCaptionStyle,
        DialogTextBlockStyle,
        HintTextBlockStyle,
        DialogLabeledTextBlockStyle,
        ToolbarButtonStyle,
        WindowControlImageButtonStyle,
        RelativeTextBlockTooltip,
        ImageToggleButtonStyle,
        CircledArrowToRightButtonStyle,
        ReadOnlyTitleTextBoxStyle,
        ReadOnlyTextBoxStyle,
        BorderImageButtonStyle,
        BorderImageToggleButtonStyle,
        HyperlinkTextBlockStyle,
        PseudoHyperlinkTextBlockStyle,
        PseudoHyperlinkStyle
    }
}
