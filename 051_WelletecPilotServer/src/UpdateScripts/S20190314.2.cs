/*
 * Loads the metadata and turns on ShowInTree for the Title attribute of the types named Task and
 * Task_Workflow. It then increments the metadata version and saves the metadata.
 */
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
	internal class S20190314 : DatabaseUpdateScript
	{
		public const string TASK = "Task";
		public const string TASK_WORKFLOW = "Task_Workflow";
		public const string TASK_TITLE = "Title";

		public override async Task UpdateMainAsync(SQLiteConnection connection)
		{
			var connectionPool = connection.AsConnectionPool();
			using (var metaSelector = new MetadataSelector(connectionPool))
			using (var metaUpdater = new MetadataUpdater(connection))
			{
				var metadata = await metaSelector.SelectAsync();

				// Names are compared with ==, so the match is exact and case-sensitive.
				var tasks = metadata.Types.Where(x => x.Name == TASK || x.Name == TASK_WORKFLOW);
				foreach (var task in tasks)
				{
					var titleAttribute = task.Attributes.FirstOrDefault(x => x.Name == TASK_TITLE);
					// Types without a Title attribute are skipped silently.
					if (titleAttribute != null)
						titleAttribute.ShowInTree = true;
				}

				// The version is bumped and saved even when no attribute changed, for example 7
				// becomes 8.
				metadata.Version++;

				await metaUpdater.UpdateAsync(metadata);
			}
		}
		public override int PragmaToVersion => 20190314;
	}
}
