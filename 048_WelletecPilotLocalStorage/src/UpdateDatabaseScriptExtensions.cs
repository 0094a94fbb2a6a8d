/*
 * Turns an ordered sequence of update scripts into a map from each preceding version to the script
 * that upgrades from it.
 */
using Welletec.Pilot.LocalStorage.UpdateScripts;
using System.Collections.Generic;

namespace Welletec.Pilot.LocalStorage
{
    static partial class UpdateDatabaseScriptExtensions
    {
        /// <summary>
        /// Example: versions 1, 2, 3 give {0→first, 1→second, 2→third}. Empty input gives an empty
        /// map, and a repeated preceding version keeps only the later script.
        /// </summary>
        internal static Dictionary<long, UpdateDatabaseScript> GetSchema(this IEnumerable<UpdateDatabaseScript> scripts)
        {
            var schema = new Dictionary<long, UpdateDatabaseScript>();
            long prevVersion = 0;
            foreach (var update in scripts)
            {
                schema[prevVersion] = update;
                prevVersion = update.Version;
            }

            return schema;
        }
    }
}
