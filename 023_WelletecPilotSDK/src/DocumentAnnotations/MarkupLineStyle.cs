namespace Welletec.Pilot.SDK.DocumentAnnotations
{
    /// <summary>
    /// Line style of a markup; cast from the stored markups by value.
    /// </summary>
    public enum MarkupLineStyle : byte
    {
        Solid = 0,
        Dashed = 1,
        Beveled = 2,
        Inset = 3,
        Underline = 4
    }
}
