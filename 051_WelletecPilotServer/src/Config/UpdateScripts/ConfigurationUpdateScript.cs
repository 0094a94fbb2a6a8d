/*
 * Base for configuration update steps: Update changes the configuration, and Version is the number
 * written into it afterwards.
 */
using System;

namespace Welletec.Pilot.Server.Config.UpdateScripts
{
    public abstract class ConfigurationUpdateScript : IConfigurationUpdateScript
    {
        public abstract int Version { get; }
        public abstract void Update(UpdateParameters updateParams);
    }
}
