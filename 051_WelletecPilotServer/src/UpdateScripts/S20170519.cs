/*
 * Rewrites stored metadata only when a type title already contains Cyrillic letters. It reads the
 * metadata and checks each type title against the Unicode Cyrillic block. If any title matches, it
 * gives the type with id 0 a Cyrillic title, raises the version and saves. HasCyrillicCodings runs
 * the same check for other callers and returns false for null metadata.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20170519 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20170519; }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var metaStorage = new MetadataSelector(connection.AsConnectionPool()))
            using (var metaUpdater = new MetadataUpdater(connection))
            {
                var meta = await metaStorage.SelectAsync();
                if (meta == null)
                {
                    throw new Exception("Failed to read metadata.");
                }

                // Nothing is written and the version stays the same when no title is Cyrillic.
                if (!meta.Types.Any(x => IsCyrillic(x.Title))) return;

                // First throws if no type has id 0.
                meta.Types.First(x=>x.Id == 0).Title = "Начало";

                meta.Version++;
                await metaUpdater.UpdateAsync(meta);
            }
        }

        public static bool HasCyrillicCodings(DMetadata meta)
        {
            return meta?.Types.Any(x=>IsCyrillic(x.Title)) == true;
        }

        static bool IsCyrillic(string text)
        {
            return Regex.IsMatch(text, @"\p{IsCyrillic}");
        }
    }
}
