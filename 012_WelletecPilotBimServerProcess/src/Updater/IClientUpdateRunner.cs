/*
 * Runs a client update from an installer file name.
 */
namespace Welletec.Pilot.BimServer.Process.Updater
{
    internal interface IClientUpdateRunner
    {
        void RunUpdate(string msiFilename);
    }
}
