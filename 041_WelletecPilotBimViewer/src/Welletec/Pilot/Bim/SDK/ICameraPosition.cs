namespace Welletec.Pilot.Bim.SDK
{
    /// <summary>
    /// A model viewer's camera as the add-ons see it, in single precision: the point looked at,
    /// the eye, the pivot and the view angle.
    /// </summary>
    public interface ICameraPosition
    {
        float X { get; }

        float Y { get; }

        float Z { get; }

        float EyeX { get; }

        float EyeY { get; }

        float EyeZ { get; }

        float PivotX { get; }

        float PivotY { get; }

        float PivotZ { get; }

        float Angle { get; }
    }
}
