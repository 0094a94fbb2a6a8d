/*
 * Service contract for model checking: per-id permission checks, reading a journal's results,
 * starting a check, polling its server operation, and factories for schema, folder and search-set
 * items. GetCheckResults is synchronous, while CheckModelAsync returns a bare Task. Results
 * therefore do not come back from the check call and are read separately.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.BimModelChecker;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.BimViewer.Viewer.BimStyles;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker
{
    public interface IBimModelCheckerService
    {
        bool HasRightsToEditBimModelCheckerItem(Guid id);
        bool HasRightsToCreateBimModelCheckerItem(Guid id);
        BimModelCheckResults GetCheckResults(IDataObject journal);
        Task CheckModelAsync(Guid journalId);
        Task<ServerOperation> GetServerOperationAsync(Guid operationId);
        Task<string> GetServerVersionAsync();
        BimModelCheckerAnalyticSchema CreateAnalyticSchema(Guid id, Guid parentId, string name, string description, long minOccures, long maxOccures, bool isNew);
        BimModelCheckerAnalyticSchemaFolder CreateAnalyticSchemaFolder(Guid id, Guid parentId, string name, bool isNew);
        /// <summary>
        /// cardinality defaults to Expected and isImported to false. parent is an
        /// IBimModelCheckerCommandSource supplied by the caller.
        /// </summary>
        BimModelCheckerSearchItem CreateModelCheckSearchSet(Guid id, Guid parentSearchId, string name, string searchSetState, string selectionSetState,
            string searchSetReferencesState, IBimModelCheckerCommandSource parent, BimCardinality cardinality = BimCardinality.Expected, bool isImported = false);  
    }
}
