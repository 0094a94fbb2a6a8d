/*
 * A configuration update script, identified only by its version number.
 */
namespace Welletec.Pilot.BimServer.Process.ConfigurationUpdater.UpdateScripts
{
    public interface IConfigurationUpdateScript
    {
        int Version { get; }
    }
}
