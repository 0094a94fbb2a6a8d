namespace Welletec.Pilot.Bim.SDK
{
    /// <summary>
    /// A clip plane of a model viewer, by the id the viewer gave it.
    /// </summary>
    public interface IClipPlane
    {
        uint Id { get; }

        IClipPlaneProperties Properties { get; }
    }
}
