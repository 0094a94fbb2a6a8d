namespace Welletec.Pilot.Bim.SDK
{
    /// <summary>
    /// A model viewer's camera with its up direction.
    /// </summary>
    public interface ICameraPosition3 : ICameraPosition2
    {
        float UpX { get; }

        float UpY { get; }

        float UpZ { get; }
    }
}
