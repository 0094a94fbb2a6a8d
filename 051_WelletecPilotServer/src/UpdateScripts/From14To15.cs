/*
 * Rewrites the stored metadata so that every attribute of every type whose Type is array becomes
 * reference; other attribute types are untouched. Missing metadata ends the update with no write.
 * Otherwise the whole metadata is saved once after the loops, even if no attribute changed.
 */
using System.Data.SQLite;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server.UpdateScripts
{
    /// <summary>
    /// Replace all array attribute types to Reference
    /// </summary>
    static class From14To15
    {
        public const string UPDATE = @"
PRAGMA user_version = 20140827;
";

        public static void PreUpdate(SQLiteConnection connection)
        {
            using (var selector = new MetadataSelector(connection))
            {
                using (var updater = new MetadataUpdater(connection))
                {
                    var meta = selector.Select();
                    if (meta == null)
                        return;
                    foreach (var type in meta.Types)
                    {
                        foreach (var attribute in type.Attributes)
                        {
                            if (attribute.Type == MAttrType.array)
                            {
                                // Only Type is assigned here; the attribute's name and other
                                // settings keep their values.
                                attribute.Type = MAttrType.reference;
                            }
                        }
                    }
                    updater.Update(meta);
                }
            }
        }
    }
}
