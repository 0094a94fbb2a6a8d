/*
 * Keeps the shortcut types present. It reads the stored metadata, and when no type carries the
 * shortcut type name it reruns the S20150817 main update on the same connection. The shortcut type
 * builder only forwards to S20150817.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    using DataClasses;
    using DataModifier;
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Threading.Tasks;

    class S20151006 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20151006;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var selector = new MetadataSelector(connection.AsConnectionPool()))
            {
                var meta = await selector.SelectAsync();
                if (meta == null)
                    throw new Exception("Failed to read metadata.");

                // The name check ignores case, so any casing of the shortcut type name counts as
                // present and skips the rerun.
                if (meta.Types.Exists(t => t.Name.Equals("Shortcut_E67517F1-93F5-4756-B651-133B816D43C8", StringComparison.OrdinalIgnoreCase)) == false)
                    await new S20150817().UpdateMainAsync(connection);
            }
        }

        /// <summary>
        /// Both counters are passed by reference, so the values S20150817 advances are visible to
        /// the caller.
        /// </summary>
        public static IEnumerable<MType> GetShortcutTypes(ref int currentSort, ref int lastTypeId)
        {
            return S20150817.GetShortcutTypes(ref currentSort, ref lastTypeId);
        }
    }
}
