/*
 * Base for update scripts; Version is the number written after Update runs.
 */
namespace Welletec.Pilot.Server.Config.UpdateScripts
{
    public abstract class ConfigurationUpdateScript : IConfigurationUpdateScript
    {
        public abstract int Version { get; }

        public abstract void Update(UpdateParameters updateParams);
    }
}
