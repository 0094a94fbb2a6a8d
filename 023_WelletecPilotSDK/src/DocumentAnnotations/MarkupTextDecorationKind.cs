namespace Welletec.Pilot.SDK.DocumentAnnotations
{
    /// <summary>
    /// Text decoration of a text markup; cast from the stored markups by value.
    /// </summary>
    public enum MarkupTextDecorationKind : byte
    {
        Highlight = 0,
        Underline = 1,
        Squiggly = 2,
        StrikeOut = 3
    }
}
