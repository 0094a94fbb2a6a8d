/*
 * Runs two passes. First, every object with TypeId 1 is rewritten with LastChange set to -1. Then
 * one named value is removed from each settings entry and the entry is saved back.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal class S20191028 : UpdateDatabaseScript
    {
        public override long Version { get { return 20191028; } }

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var objectsAllSelector = new ObjectsAllSelectorLimit(connection))
            using (var objectUpdater = new ObjectUpdater(connection))
            {
                foreach (var obj in objectsAllSelector.Enumerate(CancellationToken.None))
                {
                    if (obj.TypeId != 1)
                        continue; // типа документ
                    obj.LastChange = -1;
                    objectUpdater.Update(obj);
                }
            }

            using (var settingsKeysSelector = new SettingsAllKeysSelector(connection))
            using (var settingsSelector = new SettingsSelector(connection))
            using (var settingsUpdater = new SettingsUpdater(connection))
            {
                // All keys are read into a list first. Each entry is then loaded, edited and
                // written one at a time, and keys whose settings load as null are skipped.
                var keys = settingsKeysSelector.Select().ToList();
                foreach (var key in keys)
                {
                    var values = settingsSelector.Select(key);
                    if (values == null)
                        continue;
                    values.Values.Remove("TasksFilters-deab09c1-2276-457b-a59b-5682baec43c7"); // Старые фильтры заданий удалить
                    // The entry is written back whether or not Remove found the value.
                    settingsUpdater.Update(key, values);
                }
            }
        }
    }
}
