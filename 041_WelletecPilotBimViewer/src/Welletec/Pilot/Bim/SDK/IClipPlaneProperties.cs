namespace Welletec.Pilot.Bim.SDK
{
    /// <summary>
    /// A point of a clip plane and its normal.
    /// </summary>
    public interface IClipPlaneProperties
    {
        float X { get; }

        float Y { get; }

        float Z { get; }

        float NormalX { get; }

        float NormalY { get; }

        float NormalZ { get; }
    }
}
