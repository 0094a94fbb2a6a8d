using System;
using System.Collections.Generic;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Data
{
    /// <summary>
    /// Takes the remarks of model parts as they are loaded, changed and unloaded.
    /// </summary>
    public interface IRemarksUpdater
    {
        void AddOrUpdateRemarks(IModelPartInfo modelPartInfo, IReadOnlyList<IDataObject> remarks);
        void DeleteRemarks(IModelPartInfo modelPartInfo, IReadOnlyList<Guid> remarks);
        void CleanRemarks(IEnumerable<IfcNodeId> nodesUnloaded);
    }
}

