/*
 * Source value passed to IFileHandler.Handle; ClientApi, PilotStorage and AutoImport are numbered
 * 0 to 2.
 */
namespace Welletec.Pilot.SDK
{
    public enum FileHandlerSource
    {
        ClientApi,
        PilotStorage,
        AutoImport
    }
}
