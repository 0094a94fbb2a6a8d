/*
 * Sets LastChange to -1 on each root object listed in DObject.RootsIds and saves it. Roots that
 * are not stored are skipped.
 */
using System;
using System.Linq;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    //[251268] Пустые категории не появляются после синхронизации
    class S20160920 : UpdateDatabaseScript
    {
        public override long Version
        {
            get { return 20160920; }
        }

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (ObjectSelector objectSelector = new ObjectSelector(connection))
            using (ObjectUpdater objectUpdater = new ObjectUpdater(connection))
            {
                var rootsIds = DObject.RootsIds;

                foreach (var rootId in rootsIds)
                {
                    var root = objectSelector.Select(rootId);
                    
                    if (root == null)
                        continue;

                    // Set without checking the current value, so each stored root is saved on
                    // every run.
                    root.LastChange = -1;

                    objectUpdater.Update(root);
                }
            }
        }        
    }
}
