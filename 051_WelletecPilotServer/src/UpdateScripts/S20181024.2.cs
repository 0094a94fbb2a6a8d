/*
 * Runs the shared core migration for version 20181024 on the main database. It supplies an object
 * updater bound to this connection, a batching object selector and a selector over all object
 * GUIDs.
 */
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts
{
	internal class S20181024 : DatabaseUpdateScript
	{
		public override int PragmaToVersion => 20181024;

		public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var connectionPool = connection.AsConnectionPool();
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            using (var guidsSelector = new ObjectsAllGuidsSelector(connectionPool))
            
			using (var selectorLimit = new ObjectsAllSelectorLimitOld(connectionPool))
			{
				// The core routine is fully qualified because this class has the same name, so an
				// unqualified S20181024 would resolve to this class.
				await Welletec.Pilot.Core.UpdateScripts.S20181024.UpdateAsync(objectUpdater.UpdateAsync, selectorLimit, guidsSelector);
			}
		}
	}
}
