/*
 * Supplies the file name under which service settings are kept.
 */
namespace Welletec.Pilot.BimServer.Process.BimSettings
{
    public interface ISettingsFilenameProvider
    {
        string ServiceSettingsFilename { get; }
    }
}
