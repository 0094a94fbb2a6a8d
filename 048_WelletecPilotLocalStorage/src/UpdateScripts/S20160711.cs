/*
 * Removes empty branches under the task root. It deletes task categories with no children and
 * folders with no children inside the remaining categories. Each parent that lost a child is
 * unlinked from it, given LastChange = -1 and saved once after its loop. Returns without changes
 * when the task root is not stored.
 */
using System;
using System.Linq;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    class S20160711 : UpdateDatabaseScript
    {
        public override long Version
        {
            get { return 20160711; }
        }

        public override void PreUpdate(SQLiteConnection connection)
        {
            //[251938] Удалить устаревшую версию 17219 после загрузки 17220 ведет к падению сервера.
            using (ObjectSelector objectSelector = new ObjectSelector(connection))
            using (ObjectDeletor objectDeletor = new ObjectDeletor(connection))
            using (ObjectUpdater objectUpdater = new ObjectUpdater(connection))
            {
                bool updateTaskRoot = false;

                var taskRoot = objectSelector.Select(DObject.TaskRootId);

                if (taskRoot == null)
                    return;

                // Children whose objects cannot be loaded are dropped from this list but stay
                // listed under the root.
                var taskCategories = taskRoot.Children.Select(x => objectSelector.Select(x.ObjectId)).Where(x => x != null).ToList();

                foreach (var taskCategory in taskCategories)
                {
                    // Удаление пустых категорий
                    if (!taskCategory.Children.Any())
                    {
                        // The child is unlinked from the parent's in-memory list before the stored
                        // object is deleted; the parent is saved after the loop.
                        taskRoot.Children.Remove(taskCategory.Id);
                        updateTaskRoot = true;
                        objectDeletor.Delete(taskCategory.Id);
                        continue;
                    }

                    bool updateTaskCategory = false;

                    var folders = taskCategory.Children.Select(x => objectSelector.Select(x.ObjectId)).Where(x => x != null).ToList();

                    foreach (var folder in folders)
                    {
                        // A category is checked for emptiness before its folders are processed, so
                        // a category whose folders are all deleted here is kept in this pass.
                        if (!folder.Children.Any())
                        {
                            taskCategory.Children.Remove(folder.Id);
                            updateTaskCategory = true;
                            objectDeletor.Delete(folder.Id);
                            continue;
                        }

                    }

                    if (updateTaskCategory)
                    {
                        // The same -1 marker is set on the root below; it is set only on parents
                        // whose children changed.
                        taskCategory.LastChange = -1;
                        objectUpdater.Update(taskCategory);
                    }
                }
                if (updateTaskRoot)
                {
                    taskRoot.LastChange = -1;
                    objectUpdater.Update(taskRoot);
                }
            }
        }
    }
}
