/*
 * Fetches a model part by id and throws a plain `Exception` if it is absent, in the recycle bin or
 * permanently deleted. Objects in any other state are returned.
 */
using System;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimUtils.CollisionDetector;

namespace Welletec.Pilot.BimServer.Process.SolidStorage
{
    internal class BimSolidStorageUtils
    {
        public static DataClasses.INObject GetModelPartObject(Guid modelPartId, IDataSource dataSource)
        {
            var modelPart = dataSource.GetObject(modelPartId);

            if (modelPart is null || modelPart.StateInfo.State == DataClasses.ObjectState.InRecycleBin || modelPart.StateInfo.State == DataClasses.ObjectState.DeletedPermanently)
            {
                throw new Exception($"Model part {modelPartId} not found.");
            }

            return modelPart;
        }
    }
}
