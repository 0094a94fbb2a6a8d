/*
 * Adds a service metadata type for external files to the main database at schema version 20220815.
 * The type has integer width, height and duration attributes. UpdateMainAsync reads the current
 * metadata through MetadataSelector and leaves it unchanged if a type with the external file name
 * already exists. Otherwise it appends the new type with the next free id and sort value, raises
 * the metadata version and writes everything back through MetadataUpdater. Titles are in Russian
 * or English, as CyrillicHelper decides from the loaded metadata.
 */
using Welletec.Pilot.Core.UpdateScripts.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.UpdateScripts;
using System.Data.SQLite;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20220815 : DatabaseUpdateScript
    {
        /// <summary>
        /// The existence check matches this name exactly, including the trailing underscore, so
        /// changing it would make a rerun add a second type.
        /// </summary>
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
            IConnectionPool pool = connection.AsConnectionPool();
            using (MetadataSelector metadataSelector = new MetadataSelector(pool))
            {
                using (MetadataUpdater metadataUpdater = new MetadataUpdater(connection))
                {
                    // The helper is built from the metadata just read, so the language of the
                    // titles follows the existing database content.
                    var metadata = await metadataSelector.SelectAsync();
                    var helper = new CyrillicHelper(metadata);
                    // Equals is an ordinal, case-sensitive comparison; a match returns before
                    // anything is added, so the script can run again without duplicating the type.
                    if (metadata.Types.Any(t => t.Name.Equals(EXTERNAL_FILE_TYPE_NAME)))
                        return;
                    // Id and sort are one above the current maxima; for example, existing ids 12,
                    // 40 and 41 give the new type id 42. Max throws on an empty sequence, so at
                    // least one type must already exist.
                    int typeId = metadata.Types.Max(t => t.Id) + 1;
                    int typeSort = metadata.Types.Max(t => t.Sort) + 1;
                    metadata.Types.Add(new MType
                    {
                        Name = EXTERNAL_FILE_TYPE_NAME,
                        Title = helper.IsCyrillic ? EXTERNAL_FILE_TYPE_TITLE_RU : EXTERNAL_FILE_TYPE_TITLE_EN,
                        Id = typeId,
                        Sort = typeSort,
                        IsService = true,
                        Attributes =
                        {
                            new MAttribute
                            {
                                // DisplaySortOrder values 1, 2 and 3 put the attributes in the
                                // order width, height, duration.
                                Name = WIDTH_ATTRIBUTE_NAME,
                                Title = helper.IsCyrillic ? WIDTH_ATTRIBUTE_TITLE_RU : WIDTH_ATTRIBUTE_TITLE_EN,
                                DisplaySortOrder = 1,
                                Type = MAttrType.Integer,
                                IsService = true
                            },
                            new MAttribute
                            {
                                Name = HEIGHT_ATTRIBUTE_NAME,
                                Title = helper.IsCyrillic ? HEIGHT_ATTRIBUTE_TITLE_RU : HEIGHT_ATTRIBUTE_TITLE_EN,
                                DisplaySortOrder = 2,
                                Type = MAttrType.Integer,
                                IsService = true
                            },
                            new MAttribute
                            {
                                Name = DURATION_ATTRIBUTE_NAME,
                                Title = helper.IsCyrillic ? DURATION_ATTRIBUTE_TITLE_RU: DURATION_ATTRIBUTE_TITLE_EN,
                                DisplaySortOrder = 3,
                                Type = MAttrType.Integer,
                                IsService = true
                            }
                        }
                    });
                    // The version is raised before saving so the stored metadata carries a new
                    // number; the early return above skips both the increment and the save.
                    metadata.Version++;
                    await metadataUpdater.UpdateAsync(metadata);
                }
            }
        }
    }
}
