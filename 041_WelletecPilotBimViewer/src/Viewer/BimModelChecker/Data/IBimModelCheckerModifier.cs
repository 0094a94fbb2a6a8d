/*
 * Contract for recording changes to model-checker objects (journals, analytic schemas, search sets
 * and their folders), committing them with Apply or discarding them with Cancel. TypeProvider is
 * exposed so callers work with the same object types as the modifier.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Data
{
    public interface IBimModelCheckerModifier
    {
        void Apply();

        void Cancel();

        void CreateSearchSetFolderStructure(IdsImportState importState);

        void CreateAnalyticSchema(Guid id, Guid parentId, string name, string description, long minOccures,
            long maxOccures, List<BimModelCheckerSearchItem> applicabilities,
            List<BimModelCheckerSearchItem> requirements);

        void CreateAnalyticSchemaFolder(Guid id, Guid parentId, string name);

        void CreateJournal(Guid id, Guid parentId, bool autoRunFlag, string name);

        void CreateJournalFolder(Guid id, Guid parentId, string name);

        void CreateSearchSet(Guid id, Guid parentId, string name, string request);

        void CreateSearchSetFolder(Guid id, Guid parentId, string name);

        /// <summary>
        /// state carries the stored values so that only changed attributes are written; the two
        /// dictionaries, keyed by search-set id, give the full wanted set of links, and stored
        /// links missing from them are removed.
        /// </summary>
        void EditAnalyticSchema(Guid id, string name, string description, long minOccures, long maxOccures,
            Dictionary<Guid, BimModelCheckerSearchItem> newAplicabilities,
            Dictionary<Guid, BimModelCheckerSearchItem> newRequirenments, BimModelCheckerAnalyticSchemaState state);

        void EditAnalyticSchemaFolder(Guid id, string name, BimModelCheckerAnalyticSchemaFolderState state);

        void EditJournal(Guid id, string name, bool autoRunFlag, BimModelCheckerJournalState state);

        void EditJournalFolder(Guid id, string name);

        void DeleteItem(Guid id);

        IModelCheckerTypeProvider TypeProvider { get; }
    }
}
