/*
 * Declares a model part that joins part info, storage and disposal with loading, comparing,
 * dimming and highlighting versions and reading or editing node attributes. Versions are addressed
 * by DateTime throughout, and nodes by Guid or IfcNodeId. Initialize and BuildCache prepare the
 * part, and IsInitialized and IsReady expose its state.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimUtils.Database.BimMergers;
using Welletec.Pilot.BimViewer.Controls.Tools;
using IContextThreadDispatcher = Welletec.Pilot.BimViewer.Controls.Tools.IContextThreadDispatcher;
using Welletec.Pilot.BimViewer.Viewer.BimStyles;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Data.BimModelSource
{
    /// <summary>
    /// Модельная часть (в терминах Pilot)
    /// </summary>
    public interface IModelPart : IModelPartInfo, IModelPartStorage, IDisposable
    {
        /// <summary>
        /// Флаг инициализации БД и снапшотов
        /// </summary>
        bool IsInitialized { get; }

        bool IsReady { get; }

        void Initialize();
        void BuildCache();

        void NotifyAttributesChanged();

        /// <summary>
        /// Объект Pilot, который содержит информацию о модельно части
        /// </summary>
        IDataObject Source { get; }

        IReadOnlyCollection<BimModelPartSnapshotContext> Snapshots { get; }

        Guid RelationProxyFolderId { get; }

        /// <summary>
        /// Takes a version range, a cancellation source, and a style state that maps each IfcNodeId
        /// to a color and a flag. The progress reporter is optional and defaults to null.
        /// </summary>
        Task LoadVersion(DateTime versionFrom, DateTime versionTo, CancellationTokenTaskSource token,
            Dictionary<IfcNodeId, (ColorS, bool)> styleState, BimProgress progress = null);

        /// <summary>
        /// Compares the two versions given by their timestamps and returns the comparison info
        /// asynchronously.
        /// </summary>
        Task<VersionsComparisonInfo> CompareVersionsAsync(DateTime versionFrom, DateTime versionTo);

        /// <summary>
        /// The bool result reports whether the data object was appended as a version.
        /// </summary>
        bool AppendVersion(IDataObject dataObject);

        /// <summary>
        /// Highlighting and visibility are both set for the nodes of a single BimDiffKind per call.
        /// </summary>
        void SetNodesHighlighting(bool highlighted, BimDiffKind diffKind);
        void SetNodesVisibility(bool isVisible, BimDiffKind diffKind);

        /// <summary>
        /// invalidateParent chooses whether the parent is invalidated together with the new source.
        /// </summary>
        void SetSource(IDataObject source, bool invalidateParent);

        Task CheckProcessingStatusAsync(IDataObject source, IContextThreadDispatcher dispatcher);

        void SetState(ModelPartLoadingState state, string message);

        bool IsAllNodesDimmed { get; }

        /// <summary>
        /// versionToRestore is nullable, so a caller can leave the part without naming a version to
        /// restore.
        /// </summary>
        void ExitCompareMode(DateTime? versionToRestore);

        /// <summary>
        /// Dim has two overloads: one takes a version timestamp, the other an explicit list of node
        /// ids. UnDim takes only a timestamp.
        /// </summary>
        void Dim(DateTime toVersion);

        void Dim(IReadOnlyList<IfcNodeId> nodes);

        void UnDim(DateTime toVersion);

        void UnloadModelPart(bool unloadPermanently = true);

        void RebuildVersions();
        void SubscribeAll();
        ElementPropertySet[] GetNodeAttributes(Guid nodeId, DateTime version);
        ElementPropertySet[] GetNodeCoordinationAttributes(Guid nodeId, DateTime version);
        /// <summary>
        /// latestTop defaults to Int32.MaxValue, so by default no cap below the int range is put on
        /// the history entries requested.
        /// </summary>
        IEnumerable<IfcNode> GetNodeHistoryFromActualSnapshot(Guid nodeId, DateTime version, int latestTop = Int32.MaxValue);
        IfcNode GetIfcNode(Guid nodeId, DateTime version);
        /// <summary>
        /// Placement edits are written through the SDK object modifier that the caller passes in.
        /// </summary>
        void EditPlacement(ModelPartPlacement placement, Welletec.Pilot.SDK.IObjectModifier modifier);
        /// <summary>
        /// Edits are addressed by node id and version, the same key that
        /// GetNodeCoordinationAttributes reads by.
        /// </summary>
        void ApplyNodeCoordinationAttributesChanges(Guid nodeNodeId, DateTime version, EditableElementProperty[] editedAttributes);
        Task<List<Guid>> GetRemarksListAsync(IContextThreadDispatcher dispatcher);
        void SetStyleHolder(IBimStylesHolder bimStylesHolder);
    }
}
