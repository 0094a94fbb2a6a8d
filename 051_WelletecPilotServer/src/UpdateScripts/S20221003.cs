/*
 * Excludes task, workflow and workflow-stage types, plus the types listed as children of
 * doc_remarksFolder, from the documents search context. It also turns doc_photo360 into a
 * non-service type. Changes are written back with a raised version only when at least one type was
 * touched. ExcludeFromSearch is public and static, and S20221006 calls it too.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.UpdateScripts.Utils;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20221003 : DatabaseUpdateScript
    {
        private const string DOCUMENTS_SEARCH_SUGGESTIONS_KEY = "documents";

        public override int PragmaToVersion => 20221003;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using var metaSelector = new MetadataSelector(connection.AsConnectionPool());
            using var metaUpdater = new MetadataUpdater(connection);

            var metadata = await metaSelector.SelectAsync().ConfigureAwait(false);
            bool changed = false;

            var annotationsTypes = metadata.Types.FirstOrDefault(x => x.Name == "doc_remarksFolder")?.Children?.ToArray() ?? new int[1];
            // The double negation reduces to this: the type is a task, workflow-stage or workflow
            // type, or its id is among the remarks folder's children.
            var remarkTypes = metadata.Types.Where(i => !(!i.IsTaskType() && !i.IsWorkflowStageType() && !i.IsWorkflowType()) || annotationsTypes.Contains(i.Id));
            foreach (var type in remarkTypes)
            {
                ExcludeFromSearch(type, new[] { DOCUMENTS_SEARCH_SUGGESTIONS_KEY });
                changed = true;
            }

            var photo360PointType = metadata.Types.FirstOrDefault(x => x.Name == "doc_photo360");
            if (photo360PointType != null)
            {
                photo360PointType.IsService = false;
                changed = true;
            }

            if (changed)
            {
                metadata.Version++;
                await metaUpdater.UpdateAsync(metadata).ConfigureAwait(false);
            }
        }

        public static void ExcludeFromSearch(MType type, params string[] searchContextKeys)
        {
            // The existing configuration XML is kept and only its ExcludeFromSearch attribute is
            // overwritten. When ParseXml yields null, a bare Configuration element is used
            // instead. Keys are joined with commas, so documents and bimModelAnnotations become
            // "documents,bimModelAnnotations".
            XElement config = type.Configuration.ParseXml() ?? new XElement("Configuration");
            config.SetAttributeValue("ExcludeFromSearch", string.Join(",", searchContextKeys));
            type.Configuration = config.ToString();
        }
    }
}
