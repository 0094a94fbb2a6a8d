/*
 * Declares byte-backed markup enums whose members carry explicit numbers, so reordering them keeps
 * each value.
 */
namespace Welletec.Pilot.DataClasses.Markups;

public enum MarkupLineEndings : byte
{
    None = 0,
    Square = 1,
    Circle = 2,
    Diamond = 3,
    OpenArrow = 4,
    ClosedArrow = 5
}

public enum MarkupLineStyle : byte
{
    Solid = 0,
    Dashed = 1,
    Beveled = 2,
    Inset = 3,
    Underline = 4,
}

public enum MarkupSubtype : byte
{
    Rectangle = 0,
    Ellipse = 1,
    Line = 2,
    Polyline = 3,
    Polygon = 4,
    Ink = 5,
    /// <summary>
    /// Highlight to StrikeOut are 6 to 9 here, while the same names in MarkupTextDecorationKind are
    /// 0 to 3.
    /// </summary>
    Highlight = 6,
    Underline = 7,
    Squiggly = 8,
    StrikeOut = 9,
    Text = 10,
    FreeText = 11,
    Image = 12
}

public enum MarkupTextDecorationKind : byte
{
    Highlight = 0,
    Underline = 1,
    Squiggly = 2,
    StrikeOut = 3
}
