namespace Welletec.Pilot.SDK.DocumentAnnotations
{
    /// <summary>
    /// How a markup's geometry is given; cast from the stored markups by value.
    /// </summary>
    public enum GeometryKind : byte
    {
        Rect = 0,
        Line = 1,
        Vertices = 2,
        Ink = 3,
        QuadPoints = 4
    }
}
