/*
 * Exposes report nodes grouped by model part info and model parts by id. It also offers a
 * synchronous WaitLoaded and fills in one node's attributes.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimViewer.Data.BimModelSource;

namespace Welletec.Pilot.BimViewer.Reports
{
    public interface IReportNodesSource
    {
        IReadOnlyDictionary<IModelPartInfo, List<IfcNode>> Nodes { get; }
        IReadOnlyDictionary<Guid, IModelPart> ModelParts { get; }

        void WaitLoaded();
        void PopulateNodeAttributes(IfcNode node);
    }
}
