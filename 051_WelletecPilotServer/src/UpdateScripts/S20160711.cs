/*
 * Prunes empty year and month groupings under the task root. Each child of the task root is loaded
 * as a year. A year with no children is unlinked and deleted; otherwise each of its months that
 * has no children is unlinked and deleted. A parent is saved only when one of its children was
 * removed, and nothing happens if the task root is missing.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    using DataClasses;
    using DataModifier;
    using System.Data.SQLite;
    using System.Linq;
    using System.Threading.Tasks;

    internal class S20160711 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20160711;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var objectSelector = new ObjectSelectorOld(connection.AsConnectionPool()))
            using (var objectDeletor = new ObjectDeletor(connection))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            {
                var taskRootUpdated = false;
                var taskRoot = await objectSelector.SelectAsync(DObject.TaskRootId);
                if (taskRoot == null)
                    return;

                // Years are first loaded into a separate list, so removing entries from
                // taskRoot.Children later does not change the collection being walked.
                var years = new System.Collections.Generic.List<DObject>();
                foreach (var child in taskRoot.Children)
                {
                    var year = await objectSelector.SelectAsync(child.ObjectId);
                    if (year == null)
                        continue;

                    years.Add(year);
                }

                // A year is tested for emptiness before its months are pruned, so a year whose
                // months are all removed in this pass is kept.
                foreach (var year in years)
                {
                    if (!year.Children.Any())
                    {
                        // The child link is removed before the delete, and the task root is saved
                        // only once, after all years are handled.
                        taskRoot.Children.Remove(year.Id);
                        taskRootUpdated = true;
                        await objectDeletor.DeleteAsync(year.Id);
                        continue;
                    }

                    var yearUpdated = false;

                    var months = new System.Collections.Generic.List<DObject>();
                    foreach (var child in year.Children)
                    {
                        var month = await objectSelector.SelectAsync(child.ObjectId);
                        if (month == null)
                            continue;

                        months.Add(month);
                    }

                    foreach (var month in months)
                    {
                        if (month.Children.Any())
                            continue;

                        year.Children.Remove(month.Id);
                        yearUpdated = true;
                        await objectDeletor.DeleteAsync(month.Id);
                    }

                    if (yearUpdated)
                        await objectUpdater.UpdateAsync(year);
                }

                if (taskRootUpdated)
                    await objectUpdater.UpdateAsync(taskRoot);
            }
        }
    }
}
