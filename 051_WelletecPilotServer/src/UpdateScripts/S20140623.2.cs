/*
 * Reads the metadata through a MetadataSelector over the connection's pool view, then sets Kind to
 * System on the types named exactly "File" or "Project_folder". It then writes the whole metadata
 * back through a MetadataUpdater on the same connection. The match uses ==, so it is
 * case-sensitive; if neither name is present, the metadata is still written back unchanged.
 */
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20140623 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20140623; }
        }

        /// <summary>
        /// Marks the "File" and "Project_folder" metadata types as system (folder) types and saves
        /// the metadata again. Missing metadata aborts the upgrade.
        /// </summary>
        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var pool = connection.AsConnectionPool();
            using (var metadataSelector = new MetadataSelector(pool))
            using (var metadataUpdater = new MetadataUpdater(connection))
            {
                var metadata = await metadataSelector.SelectAsync();
                if (metadata == null)
                {
                    throw new System.Exception("Failed to read metadata.");
                }
                foreach (var metaType in metadata.Types)
                {
                    if (metaType.Name == "File" || metaType.Name == "Project_folder")
                        metaType.Kind = Welletec.Pilot.DataClasses.TypeKind.System;
                }
                await metadataUpdater.UpdateAsync(metadata);
            }
        }
    }
}
