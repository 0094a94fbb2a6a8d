/*
 * Makes sure the main database's metadata holds a service type named externalFile_ with three
 * integer service attributes: width, height and duration. The script reads the whole metadata and
 * checks for the type by exact name. Only when the type is absent does it append it with fresh id
 * and sort values, raise the metadata version and write everything back; otherwise nothing is
 * written. Titles are Russian or English, chosen by the CyrillicHelper built from the same
 * metadata.
 */
#nullable enable
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20220815 : DatabaseUpdateScript
    {
        private const string EXTERNAL_FILE_TYPE_NAME = "externalFile_";
        private const string EXTERNAL_FILE_TYPE_TITLE_EN = "External file";
        private const string EXTERNAL_FILE_TYPE_TITLE_RU = "Внешний файл";

        private const string WIDTH_ATTRIBUTE_NAME = "width";
        private const string WIDTH_ATTRIBUTE_TITLE_EN = "Width";
        private const string WIDTH_ATTRIBUTE_TITLE_RU = "Ширина";

        private const string HEIGHT_ATTRIBUTE_NAME = "height";
        private const string HEIGHT_ATTRIBUTE_TITLE_EN = "Height";
        private const string HEIGHT_ATTRIBUTE_TITLE_RU = "Высота";

        private const string DURATION_ATTRIBUTE_NAME = "duration";
        private const string DURATION_ATTRIBUTE_TITLE_EN = "Duration";
        private const string DURATION_ATTRIBUTE_TITLE_RU = "Длительность";

        public override int PragmaToVersion => 20220815;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            // Reading goes through a pool view of the connection, while the updater takes the
            // connection itself, so both act on the same database.
            IConnectionPool pool = connection.AsConnectionPool();

            using var metadataSelector = new MetadataSelector(pool);
            using var metadataUpdater = new MetadataUpdater(connection);

            DMetadata metadata = await metadataSelector.SelectAsync().ConfigureAwait(false);
            var helper = new CyrillicHelper(metadata);

            // The name match is exact and case-sensitive, so a rerun finds the type and adds no
            // second copy.
            if (!metadata.Types.Any(t => t.Name.Equals(EXTERNAL_FILE_TYPE_NAME)))
            {
                // The new id and sort are one past the current maxima: ids up to 57 and sorts up
                // to 30 give 58 and 31. Max throws if the type list is empty.
                int newId = metadata.Types.Max(t => t.Id) + 1;
                int sort = metadata.Types.Max(t => t.Sort) + 1;

                metadata.Types.Add(new MType
                {
                    Name = EXTERNAL_FILE_TYPE_NAME,
                    Title = helper.IsCyrillic ? EXTERNAL_FILE_TYPE_TITLE_RU : EXTERNAL_FILE_TYPE_TITLE_EN,
                    Id = newId,
                    Sort = sort,
                    IsService = true,
                    Attributes =
                    {
                      new MAttribute
                      {
                          // DisplaySortOrder values 1 to 3 fix the order in which width, height
                          // and duration are shown.
                          Name = WIDTH_ATTRIBUTE_NAME,
                          Title = helper.IsCyrillic ? WIDTH_ATTRIBUTE_TITLE_RU : WIDTH_ATTRIBUTE_TITLE_EN,
                          DisplaySortOrder = 1,
                          Type = MAttrType.integer,
                          IsService = true
                      }, new MAttribute
                      {
                          Name = HEIGHT_ATTRIBUTE_NAME,
                          Title = helper.IsCyrillic ? HEIGHT_ATTRIBUTE_TITLE_RU : HEIGHT_ATTRIBUTE_TITLE_EN,
                          DisplaySortOrder = 2,
                          Type = MAttrType.integer,
                          IsService = true
                      }, new MAttribute
                      {
                          Name = DURATION_ATTRIBUTE_NAME,
                          Title = helper.IsCyrillic ? DURATION_ATTRIBUTE_TITLE_RU : DURATION_ATTRIBUTE_TITLE_EN,
                          DisplaySortOrder = 3,
                          Type = MAttrType.integer,
                          IsService = true
                      }
                    }
                });
                // The version is raised only together with the write, so metadata that was not
                // changed keeps its version.
                metadata.Version++;
                await metadataUpdater.UpdateAsync(metadata).ConfigureAwait(false);
            }
        }
    }
}
