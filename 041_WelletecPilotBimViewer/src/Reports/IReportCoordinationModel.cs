/*
 * Extends the report node source with observation of a coordination model. It exposes a nullable
 * model id and actual version, and looks up model parts and IFC nodes by Guid.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimViewer.Data.BimModelSource;
using Welletec.Pilot.BimViewer.Data.ChangeWatcher;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;
using Welletec.Pilot.BimViewer.Viewer.Remarks;
using Welletec.Pilot.BimViewer.Viewer.Versions.BimObjectVersions;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Reports
{
    public interface IReportCoordinationModel: IReportNodesSource
    {
        Guid? CoordinationModelId { get; }
        DateTime? ActualVersion { get; }

        /// <summary>
        /// Both overloads take an optional id array that defaults to null. The second also takes a
        /// report node collector.
        /// </summary>
        Task ObserveModel(IDataObject coordinationModel, Guid[] modelPartsIds = null);
        Task ObserveModel(IDataObject coordinationModel, ReportIfcNodeCollector updateService,
            Guid[] modelPartsAndShortcutsIdsToLoad = null);

        IDataObject GetModelPart(Guid modelPartId);
        IfcNode GetIfcNode(Guid id);
    }
}
