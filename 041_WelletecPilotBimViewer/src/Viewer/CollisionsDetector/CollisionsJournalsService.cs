/*
 * Contracts for collision journals. A folder provider resolves cache locations per journal and per
 * file. A service creates, edits, deletes and runs collision journals and drives the viewer while
 * their results are shown. The service is also an ICollisionSearchService and is IDisposable.
 * Journals are addressed by Guid in some methods and by IDataObject in others, so callers may need
 * to hold both.
 */
using Welletec.Pilot.Bim.SDK.Search;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimIds;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.CollisionDetector;
using Welletec.Pilot.BimUtils.CollisionDetector.CollisionSearchService;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Data.BimModelSource;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Viewer.CollisionsDetector.JournalDetails;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Application = System.Windows.Application;
using Point3d = Welletec.Pilot.BimUtils.Point3dfm;
using Point3df = Welletec.Pilot.BimUtils.Point3dfm;
using Welletec.Pilot.Bim.SDK.ModelViewer;
using Welletec.Pilot.BimViewer.Viewer.BrowserControl;
using Welletec.Pilot.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Drawing.Printing;
using Welletec.Pilot.BimViewer.ViewModel;
using JournalRequest = Welletec.Pilot.BimUtils.CollisionDetector.JournalRequest;

namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector
{
    public interface ICollisionDetectorFolderProvider
    {
        string GetJournalCache(Guid journalId);
        string GetFileCache(Guid fileId);
        /// <summary>
        /// force is optional and is false unless passed.
        /// </summary>
        IEnumerable<string> GetCollisionFiles(IDataObject journal, DateTime cacheRevision, bool force = false);
    }

    public interface ICollisionsJournalsService : ICollisionSearchService, IDisposable
    {
        /// <summary>
        /// Returns the created IDataObject, with the caller choosing journalId. Search sets arrive
        /// as IList here but as IReadOnlyCollection in EditJournal.
        /// </summary>
        IDataObject CreateJournal(
            IDataObject journalsFolder,
            Guid journalId,
            string name,
            double weekDistance,
            bool startDetectionAuto,
            bool checkSpaces,
            bool checkVoids,
            bool includeDescendants,
            IList<Guid> leftSearchSets,
            IList<Guid> rightSearchSets);

        IDataObject CreateJournalFolder(
            IDataObject journalsFolder,
            Guid journalFolderId,
            string name);

        /// <summary>
        /// The journal to edit comes last, after all the new values.
        /// </summary>
        void EditJournal(
            string name,
            double weekDistance,
            bool startDetectionAuto,
            bool checkSpaces,
            bool checkVoids,
            bool includeDescendants,
            IReadOnlyCollection<Guid> leftSearchSets,
            IReadOnlyCollection<Guid> rightSearchSets,
            IDataObject journalObject
        );

        /// <summary>
        /// Takes a ServerOperationStatus, the same type that IJournalItem.State exposes as
        /// nullable.
        /// </summary>
        void SetJournalState(Guid id, ServerOperationStatus state);

        void EditName(string name, Guid objectId);
        void DeleteJournals(List<Guid> journalIds);
        Task<ICollisionResults> GetCollisionResults(IDataObject journal, JournalRequest request);
        Task<IEnumerable<CollisionId>> GetCollisionsIds(Guid journalId);
        /// <summary>
        /// Has the same signature as ICollisionDetectorService.DetectCollisionsAsync, so a single
        /// public method can implement both interfaces.
        /// </summary>
        Task<Guid> DetectCollisionsAsync(Guid objectId, List<Guid> leftSearchSet, List<Guid> rightSearchSet);

        void UpdateCollisionsJournal(
            IDataObject journal,
            IssueItem[] issueItems);

        /// <summary>
        /// Takes both the previous and the new issue lists in one call, while
        /// DiscardHighlightCollisions takes a single list.
        /// </summary>
        void HighlightCollisions(
            IReadOnlyList<IssueItem> oldIssueItems,
            IReadOnlyList<IssueItem> newIssueItems);
        void DiscardHighlightCollisions(IReadOnlyList<IssueItem> issueItems);
        bool IsInCollisionHighlightingMode { get; }

        bool HasRightsToEditJournal(Guid id);

        bool HasRightsToCreateJournals(Guid parentId);
        IfcNode GetIfcNode(Guid guid);
        void ZoomToFitCollision(IfcNodeId[] collisionNodesIds);
        /// <summary>
        /// Point3d is an alias of Point3dfm, as is Point3df, so min and max are both Point3dfm
        /// corners.
        /// </summary>
        void ZoomToFitMesh(Point3d min, Point3d max);
        void CleanSingleMesh();

        IEnumerable<IDataObject> GetModelParts();
        void HideAllButSelected(IfcNodeId[] selected);
        void ResetHiddenNodes();
        DateTime? GetModelPartActualVersion(Guid modelPartId);
        void SetRootCollisionJournalFolder(IDataObject rootDirectory);
        IEnumerable<IDataObject> GetAllCollisionJournals();

        /// <summary>
        /// Has the same EventHandler signature as IRepositoryFolderObserver.DataObjectsUpdated.
        /// </summary>
        event EventHandler DataObjectsUpdated;

    }
}
