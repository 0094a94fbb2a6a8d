/*
 * Update script to version 20150817 that adds a Shortcut type of File kind to the metadata unless
 * a type with that name exists. It then saves the metadata with its version raised by one.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20150817 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20150817; }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var metadataUpdater = new MetadataUpdater(connection))
            using (var metadataSelector = new MetadataSelector(connection.AsConnectionPool()))
            {
                var meta = await metadataSelector.SelectAsync();
                
                if (meta == null)
                    throw new Exception("Failed to read metadata.");

                // The new type's id and sort follow the current maximum of each; Max throws if
                // there are no types.
                var typeId = meta.Types.Max(t => t.Id);
                var sort = meta.Types.Max(t => t.Sort);

                foreach (var type in GetShortcutTypes(ref sort, ref typeId))
                {
                    // Если не нашли, значит еще не добавлен
                    if (!meta.Types.Any(x => x.Name == type.Name))
                    {
                        meta.Types.Add(type);
                    }
                }

                // The version is raised even when the type already existed and nothing was added.
                meta.Version++;
                await metadataUpdater.UpdateAsync(meta);
            }
        }

        /// <summary>
        /// Returns a single type that takes the next sort and id; for example, with 50 as the
        /// highest id it gets 51 and lastTypeId is left at 51.
        /// </summary>
        public static IEnumerable<MType> GetShortcutTypes(ref int currentSort, ref int lastTypeId)
        {
            var shortcut = new MType
            {
                Sort = ++currentSort,
                Id = ++lastTypeId,
                Title = "Shortcut",
                Name = "Shortcut_E67517F1-93F5-4756-B651-133B816D43C8",
                Kind = TypeKind.File
            };

            return new[] { shortcut };
        }
    }
}
