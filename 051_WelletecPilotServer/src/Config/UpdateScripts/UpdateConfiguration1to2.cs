using System.Linq;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Config.UpdateScripts
{
    /// <summary>
    /// Update <see cref="Configuration"/> parameters
    /// </summary>
    static class UpdateConfiguration1To2
    {
        /// <summary>
        /// When no database has <see cref="DatabaseParameters.WarmUp"/> property set, all databases get it set to true
        /// </summary>
        public static bool Update(Configuration configuration)
        {
            // An empty database list also satisfies All, but the loop then changes nothing. If any
            // database already has WarmUp set, all settings stay as they are.
            if (configuration.Databases.All(x => !x.WarmUp))
                foreach (var dbParameters in configuration.Databases)
                    dbParameters.WarmUp = true;
            // The version advances even when nothing changed, so this script runs only once.
            configuration.Version = 2;
            // Always reports a change so the bumped version gets saved.
            return true;
        }
    }
}
