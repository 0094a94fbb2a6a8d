namespace Welletec.Pilot.BimServer.Process.MetadataUpdater
{
    /// <summary>
    /// The metadata version this server brings coordination models to: one step a version
    /// updater (V1 to V18), the version below which 034's IsModelOutdated calls a model outdated.
    /// </summary>
    internal static class BimMetadataVersionUpdater
    {
        public const int SERVER_VERSION = 18;
    }
}
