using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.DataClasses;
using System;


namespace Welletec.Pilot.BimServer.Process.SolidStorage
{
	/// <summary>
	/// Looks up the model part that solid detection works against and rejects it unless it exists
	/// in a usable state.
	/// </summary>
	internal class IfcSolidDetectorUtils
	{
		public static INObject GetModelPartObject(Guid modelPartId, IDataSource dataSource)
		{
			INObject obj = dataSource.GetObject(modelPartId);
			// Objects in the recycle bin or deleted permanently count as absent here, the same as a
			// missing object.
			if (obj == null || obj.StateInfo.State == ObjectState.InRecycleBin || obj.StateInfo.State == ObjectState.DeletedPermanently)
			{
				throw new Exception($"Model part {modelPartId} not found.");
			}
			return obj;
		}
	}
}
