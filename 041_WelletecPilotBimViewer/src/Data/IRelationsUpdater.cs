/*
 * Receives relation changes for each model part. Added or updated relations arrive as data
 * objects, and deleted ones arrive only as Guids.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Data
{
    public interface IRelationsUpdater : IDisposable
    {
        void AddOrUpdateRelations(IModelPartInfo modelPartInfo, IReadOnlyList<IDataObject> relations);

        void DeleteRelations(IModelPartInfo modelPartInfo, IReadOnlyList<Guid> relations);
    }
}
