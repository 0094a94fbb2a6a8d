namespace Welletec.Pilot.SDK.DocumentAnnotations
{
    /// <summary>
    /// Kind of a document markup. The client casts its stored markups into it by value, so the values
    /// keep the stored ones.
    /// </summary>
    public enum MarkupSubtype : byte
    {
        Rectangle = 0,
        Ellipse = 1,
        Line = 2,
        Polyline = 3,
        Polygon = 4,
        Ink = 5,
        Highlight = 6,
        Underline = 7,
        Squiggly = 8,
        StrikeOut = 9,
        Text = 10,
        FreeText = 11,
        Image = 12
    }
}
