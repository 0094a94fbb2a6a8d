/*
 * Applies the core S20160310.UpdateObject conversion to both snapshots of every change in each
 * local changeset, writing each changeset back, and then to every stored object, writing each one
 * back. Old is skipped when null, while New is passed in unconditionally.
 */
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.Core;
using CoreUpdateScripts = Welletec.Pilot.Core.UpdateScripts;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    class S20160310 : UpdateDatabaseScript
    {
        public override long Version
        {
            get { return 20160310; }
        }

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var selectObjects = new ObjectsAllSelectorLimit(connection))
            using (var updater = new ObjectUpdater(connection))
            using (var selectChangesets = new LocalChangesetSelector(connection))
            using (var getIds = new ObjectsAllGuidsSelector(connection))
            using (var changesetUpdater = new LocalChangesetUpdater(connection))
            {
                // The changeset list is read into memory before updates are written through the
                // same connection.
                foreach (var changeset in selectChangesets.Select().ToList())
                {
                    foreach (var chd in changeset.Changes)
                    {
                        if(chd.Old != null)
                            CoreUpdateScripts.S20160310.UpdateObject(chd.Old);
                        CoreUpdateScripts.S20160310.UpdateObject(chd.New);
                    }
                    changesetUpdater.Update(changeset);
                }

                // Every yielded object is written back, whether or not the conversion changed it.
                foreach (var obj in selectObjects.EnumerateToUpdate(getIds))
                {
                    CoreUpdateScripts.S20160310.UpdateObject(obj);
                    updater.Update(obj);
                }
            }
        }
    }
}
