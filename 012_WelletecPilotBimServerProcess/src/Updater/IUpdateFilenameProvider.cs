/*
 * Supplies the installer name, package prefix, and temporary file and zip names used for updating.
 */
namespace Welletec.Pilot.BimServer.Process.Updater
{
    internal interface IUpdateFilenameProvider
    {
        string GetMsiUpdateFileName();
        string GetPackagePrefix();
        string GetTempUpdateFileName();
        string GetTempUpdateZipFileName();
    }
}
