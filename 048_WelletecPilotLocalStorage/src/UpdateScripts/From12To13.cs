/*
 * Retypes attributes in the stored metadata: every attribute of every type whose type is Link
 * becomes Date, and the metadata is written back once after the loop.
 */
using System.Data.SQLite;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    static class From12To13
    {
        public const string UPDATE =
@"
PRAGMA user_version = 20140827;
";
        public static void PreUpdate(SQLiteConnection connection)
        {
            using (var selector = new MetadataSelector(connection))
            using (var updater = new MetadataUpdater(connection))
            {
                var metadata = selector.Select();
                // A null result ends the step without writing anything.
                if (metadata == null)
                    return;

                foreach (var type in metadata.Types)
                {
                    foreach (var attribute in type.Attributes)
                        if (attribute.Type == MAttrType.Link)
                            attribute.Type = MAttrType.Date;
                }

                updater.Update(metadata);
            }
        }
    }
}
