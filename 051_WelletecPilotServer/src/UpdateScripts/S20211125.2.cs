/*
 * Re-saves objects in the main database through a shared core routine, which receives the
 * selector's SelectAsync and a callback. The callback first saves each object, then hands its
 * current inheritable records to InheritableAccessUpdater, passing the list even when it is empty.
 */
using System.Data.SQLite;
using System.Linq;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20211125 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get
            {
                return 20211125;
            }
        }

        public override async System.Threading.Tasks.Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var objectSelector = new ObjectSelectorOld(connection.AsConnectionPool()))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            using (var inheritableAccessUpdater = new InheritableAccessUpdater(connection))
            {
                await Pilot.Core.UpdateScripts.S20211125.UpdateObjectsAsync(objectSelector.SelectAsync, async (obj) =>
                {
                    await objectUpdater.UpdateAsync(obj);
                    await inheritableAccessUpdater.UpdateAsync(obj.Id, obj.Access.Where(x => x.Access.IsInheritable).ToList());
                });
            }
        }
    }
}
