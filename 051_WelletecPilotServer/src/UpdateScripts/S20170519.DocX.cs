/*
 * When any metadata type title already contains a Cyrillic letter, this step gives the type with
 * Id 0 a Cyrillic title and saves the metadata as a new version. Otherwise it leaves the metadata
 * untouched. HasCyrillicCodings applies the same test for callers and returns false for null
 * metadata.
 */
using Welletec.Pilot.DataClasses;
using System.Linq;
using System.Text.RegularExpressions;

namespace Welletec.Pilot.Server.UpdateScripts
{
    using System;
    using System.Data.SQLite;
    using System.Threading.Tasks;

    internal class S20170519 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20170519; }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var selector = new MetadataSelector(connection.AsConnectionPool()))
            using (var updater = new MetadataUpdater(connection))
            {
                var meta = await selector.SelectAsync();
                if (meta == null)
                    throw new Exception("Failed to read metadata.");

                if (!meta.Types.Any(x => IsCyrillic(x.Title)))
                    return;

                // First throws if no type has Id 0.
                var unspecifiedType = meta.Types.First(x => x.Id == 0);
                unspecifiedType.Title = "Начало";

                meta.Version++;
                await updater.UpdateAsync(meta);
            }
        }

        public static bool HasCyrillicCodings(DMetadata meta)
        {
            return meta != null && meta.Types.Any(x => IsCyrillic(x.Title));
        }

        private static bool IsCyrillic(string str)
        {
            // Matches if any single character falls in the Unicode Cyrillic block; a null title
            // makes Regex.IsMatch throw.
            return Regex.IsMatch(str, @"\p{IsCyrillic}");
        }
    }
}
