/*
 * Adds one Shortcut service type to the metadata unless a type with its name already exists, and
 * saves the metadata as version 20150817. Its id and sort position come right after the current
 * maxima, allotted by GetShortcutTypes through the ref counters.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.Threading.Tasks;
using System.Linq;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20150817 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get
            {
                return 20150817;
            }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var updater = new MetadataUpdater(connection))
            {
                using (var selector = new MetadataSelector(connection.AsConnectionPool()))
                {
                    var meta = await selector.SelectAsync();
                    if (meta == null)
                        throw new System.Exception("Failed to read metadata.");

                    // Both maxima throw on an empty type list; e.g. max id 50 and max sort 12 give
                    // the shortcut id 51 and sort 13.
                    var lastTypeId = meta.Types.Max(t => t.Id);
                    var currentSort = meta.Types.Max(t => t.Sort);
                    var pluginTypes = GetShortcutTypes(ref currentSort, ref lastTypeId);

                    // добавление типов, если их нет
                    foreach (var type in pluginTypes)
                    {
                        // Name comparison only; on metadata that already holds the shortcut
                        // nothing is added, yet the version is still raised and saved.
                        if (meta.Types.Any(x => x.Name == type.Name))
                            continue;
                        meta.Types.Add(type);
                    }

                    meta.Version++;

                    await updater.UpdateAsync(meta);
                }
            }
        }

        /// <summary>
        /// Pre-increments both counters, so the caller's values end at the id and sort given to the
        /// shortcut.
        /// </summary>
        public static IEnumerable<MType> GetShortcutTypes(ref int currentSort, ref int lastTypeId)
        {
            return new[]
            {
                new MType
                {
                    Title = "Shortcut",
                    Name = "Shortcut_E67517F1-93F5-4756-B651-133B816D43C8",
                    Sort = ++currentSort,
                    Id = ++lastTypeId,
                    Kind = TypeKind.Service
                }
            };
        }
    }
}
