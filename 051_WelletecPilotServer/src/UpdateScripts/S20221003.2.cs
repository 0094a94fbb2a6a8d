/*
 * Removes task, workflow, workflow stage and remark folder child types from the documents search
 * context, and clears the service flag of the doc_photo360 type, at schema version 20221003.
 * UpdateMainAsync edits the loaded types in place and saves with a raised version only when at
 * least one edit was made. ExcludeFromSearch is public and static, and S20221006 calls it too.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.UpdateScripts;
using Welletec.Pilot.Server.Core.UpdateScripts.Utils;
using System.Data.SQLite;
using System.Xml.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20221003 : DatabaseUpdateScript
    {
        private const string DOCUMENTS_SEARCH_SUGGESTIONS_KEY = "documents";

        public override int PragmaToVersion => 20221003;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (MetadataSelector metaSelector = new MetadataSelector(connection.AsConnectionPool()))
            {
                using (MetadataUpdater metaUpdater = new MetadataUpdater(connection))
                {
                    var metadata = await metaSelector.SelectAsync();
                    var toSave = false;
                    // Without a doc_remarksFolder type or its children, the fallback new int[1]
                    // holds a single 0, so this test then matches only a type whose Id is 0.
                    var remarkFolderChildIds = metadata.Types
                        .FirstOrDefault(x => x.Name == "doc_remarksFolder")?.Children?.ToArray() ?? new int[1];
                    foreach (var type in metadata.Types)
                    {
                        if (type.IsTaskType() || type.IsWorkflowStageType() || type.IsWorkflowType()
                            || remarkFolderChildIds.Contains(type.Id))
                        {
                            ExcludeFromSearch(type, DOCUMENTS_SEARCH_SUGGESTIONS_KEY);
                            // toSave is set even when the configuration already had this
                            // exclusion, so the version rises whenever any matching type exists.
                            toSave = true;
                        }
                    }

                    var type360 = metadata.Types.FirstOrDefault(x => x.Name == "doc_photo360");
                    if (type360 != null)
                    {
                        type360.IsService = false;
                        toSave = true;
                    }

                    if (toSave)
                    {
                        metadata.Version++;
                        await metaUpdater.UpdateAsync(metadata);
                    }
                }
            }
        }

        public static void ExcludeFromSearch(MType type, params string[] searchContextKeys)
        {
            // When ParseXml yields null, a new empty Configuration element is used instead.
            var conf = type.Configuration.ParseXml()
                       ?? new XElement("Configuration");
            // SetAttributeValue replaces any earlier value rather than merging it; keys documents
            // and bimModelAnnotations give ExcludeFromSearch="documents,bimModelAnnotations".
            conf.SetAttributeValue("ExcludeFromSearch", string.Join(",", searchContextKeys));
            type.Configuration = conf.ToString();
        }
    }
}
