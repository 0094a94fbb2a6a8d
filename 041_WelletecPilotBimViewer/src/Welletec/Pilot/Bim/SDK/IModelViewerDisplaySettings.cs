namespace Welletec.Pilot.Bim.SDK
{
    /// <summary>
    /// A model viewer's display settings.
    /// </summary>
    public interface IModelViewerDisplaySettings
    {
        IModelViewerCommonSettings ModelViewerCommonSettings { get; }
    }
}
