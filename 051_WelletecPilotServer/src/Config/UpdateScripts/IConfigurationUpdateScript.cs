/*
 * Identifies a configuration update script by a single integer Version.
 */
namespace Welletec.Pilot.Server.Config.UpdateScripts
{
  public interface IConfigurationUpdateScript
  {
    int Version { get; }
  }
}
