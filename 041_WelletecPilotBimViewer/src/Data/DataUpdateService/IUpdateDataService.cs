/*
 * Declares an update hub that implements each updater interface itself. It keeps Subscribe and
 * Unsubscribe pairs for node, remark, relation, version, issue item and search panel updaters.
 * OnModelPartChanged takes the changed part's info, and the hub is disposable.
 */
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimViewer.Viewer.SearchSets;
using Welletec.Pilot.BimViewer.Viewer.Versions.BimObjectVersions;
using System;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimViewer.Data.DataUpdateService
{
    public interface IUpdateDataService : INodesUpdater, IVersionsUpdater, IRemarksUpdater, IDisposable, 
        IRelationsUpdater, IIssueItemsUpdater, ISearchPanelUpdater
    {
        void Subscribe(INodesUpdater nodesUpdater);
        void Unsubscribe(INodesUpdater nodesUpdater);

        void Subscribe(IRemarksUpdater remarksUpdater);
        void Unsubscribe(IRemarksUpdater remarksUpdater);

        void Subscribe(IRelationsUpdater relationsUpdater);
        void Unsubscribe(IRelationsUpdater relationsUpdater);

        void Subscribe(IVersionsUpdater versionUpdater);
        void Unsubscribe(IVersionsUpdater versionUpdater);

        void Subscribe(IIssueItemsUpdater issueItemsUpdater);
        void Unsubscribe(IIssueItemsUpdater issueItemsUpdater);

        void Subscribe(ISearchPanelUpdater searchPanelUpdater);
        void Unsubscribe(ISearchPanelUpdater searchPanelUpdater);
        void OnModelPartChanged(IModelPartInfo modelPartInfo);
        /// <summary>
        /// Drops every registration in one call, without naming the updater instances.
        /// </summary>
        void UnsubscribeAll();
    }
}
