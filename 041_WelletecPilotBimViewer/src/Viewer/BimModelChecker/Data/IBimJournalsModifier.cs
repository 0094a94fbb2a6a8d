/*
 * Contract for building and changing the model checker's tree of analytic schemas, journals,
 * collision journals, search sets and their folders. Each create call takes a Guid chosen by the
 * caller plus a parentId and returns nothing. A caller that nests new items must therefore
 * generate the parent's Guid before creating its children. Apply and Cancel take no arguments, so
 * they act on whatever the implementation has gathered from earlier calls. TypeProvider exposes an
 * IJournalsTypeProvider alongside these operations.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimUtils.BimModelChecker;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Data
{
    public interface IBimJournalsModifier
    {
        void Apply();
        void Cancel();

        // Создание
        void CreateSearchSetFolderStructure(IdsImportState importState);
        /// <summary>
        /// The two overloads differ only in how applicability and requirement conditions are
        /// passed: as BimModelCheckerSearchItem objects here, or as Guid lists in the next one.
        /// </summary>
        void CreateAnalyticSchema(Guid id,
            Guid parentId,
            string name,
            string description,
            long minOccures,
            long maxOccures,
            List<BimModelCheckerSearchItem> applicabilities,
            List<BimModelCheckerSearchItem> requirements);
        void CreateAnalyticSchema(Guid id,
            Guid parentId,
            string name,
            string description,
            long minOccures,
            long maxOccures,
            List<Guid> applicabilities,
            List<Guid> requirements);
        void CreateAnalyticSchemaFolder(Guid id, Guid parentId, string name);
        void CreateJournal(Guid id, Guid parentId, bool autoRunFlag, string name);
        void CreateJournalFolder(Guid id, Guid parentId, string name);

        void CreateCollisionJournal(
            Guid id,
            Guid parentId,
            string name,
            double weekDistance,
            bool startDetectionAuto,
            bool checkSpaces,
            bool checkVoids,
            bool includeDescendants,
            IEnumerable<Guid> left,
            IEnumerable<Guid> right);

        /// <summary>
        /// Unlike most edit methods, this one names its target by an IDataObject rather than a
        /// Guid, and it takes read-only collections for both sides.
        /// </summary>
        void EditCollisionJournal(
           IDataObject existingDataObj,
            string name,
            double weekDistance,
            bool startDetectionAuto,
            bool checkSpaces,
            bool checkVoids,
            bool includeDescendants,
            IReadOnlyCollection<Guid> left,
            IReadOnlyCollection<Guid> right);

        void CreateCollisionJournalFolder(Guid id, Guid parentId, string name);

        void CreateSearchSet(Guid id, Guid parentId, string name, string request, string selectionRequest, string searchSetReferences);
        void EditSearchSet(Guid id, string name, string request, string selectionRequest, string searchSetReferences);
        void CreateSearchSetFolder(Guid id, Guid parentId, string name);

        // Редактирование
        void EditAnalyticSchema(Guid id, string name, string description, long minOccures, long maxOccures,
            Dictionary<Guid, BimModelCheckerSearchItem> newApplicabilities, Dictionary<Guid, BimModelCheckerSearchItem> newRequirements, BimModelCheckerAnalyticSchemaState state);

        void EditAnalyticSchema(Guid id,
            string modelDisplayName,
            string modelDescription,
            long modelMinOccurs,
            long modelMaxOccurs,
            List<Guid> newApplicabilities,
            List<Guid> newRequirements,
            IDataObject existingData);
        void EditAnalyticSchemaFolder(Guid id, string name, BimModelCheckerAnalyticSchemaFolderState state);
        void EditJournal(Guid id, string name, bool autoRunFlag, BimModelCheckerJournalState state);
        void EditJournalFolder(Guid id, string name);
        

        /// <summary>
        /// The only delete method. It is keyed by id alone and serves every item kind created
        /// above.
        /// </summary>
        void DeleteItem(Guid id);

        IJournalsTypeProvider TypeProvider { get; }
    }
}
