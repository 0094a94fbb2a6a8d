namespace Welletec.Pilot.Bim.SDK
{
    /// <summary>
    /// A model viewer's camera with the point looked at and the pivot in double precision.
    /// </summary>
    public interface ICameraPosition2
    {
        double X { get; }

        double Y { get; }

        double Z { get; }

        float EyeX { get; }

        float EyeY { get; }

        float EyeZ { get; }

        double PivotX { get; }

        double PivotY { get; }

        double PivotZ { get; }

        float Angle { get; }
    }
}
