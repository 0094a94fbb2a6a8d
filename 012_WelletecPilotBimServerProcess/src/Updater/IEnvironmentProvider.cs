/*
 * Returns a string naming the current environment.
 */
namespace Welletec.Pilot.BimServer.Process.Updater
{
    internal interface IEnvironmentProvider
    {
        string GetEnvironment();
    }
}
