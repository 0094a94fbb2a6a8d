/*
 * Reruns the S20150817 update to add shortcut types, but only when the metadata has no type with
 * the shortcut name checked below; GetShortcutTypes forwards straight to S20150817.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20151006 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20151006; }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var selector = new MetadataSelector(connection.AsConnectionPool()))
            {
                var meta = await selector.SelectAsync();
                if (meta == null)
                    throw new System.Exception("Failed to read metadata.");
                // The name is compared ignoring case; a match means the types are already there,
                // so nothing is added.
                if (meta.Types.Exists(t => t.Name.Equals("Shortcut_E67517F1-93F5-4756-B651-133B816D43C8",
                    System.StringComparison.OrdinalIgnoreCase)))
                {
                   //shortcuts allready exist (clean start)
                    return;
                }

                await new S20150817().UpdateMainAsync(connection);
            }
        }

        /// <summary>
        /// Both ref arguments go straight through, so any change S20150817 makes to them reaches
        /// the caller.
        /// </summary>
        public static IEnumerable<MType> GetShortcutTypes(ref int currentSort, ref int lastTypeId)
        {
            return S20150817.GetShortcutTypes(ref currentSort, ref lastTypeId);
        }
    }
}
