/*
 * Gives the shared core step of the same name an object selector and a per-object callback, both
 * bound to the main connection.
 */
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    using Core = Welletec.Pilot.Core.UpdateScripts;

    class S20211125 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20211125;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var objectSelector = new ObjectSelectorOld(connection.AsConnectionPool()))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            using (var inheritableAccessUpdater = new InheritableAccessUpdater(connection))
            {
                await Core.S20211125.UpdateObjectsAsync(
                    objectSelector.SelectAsync,
                    async obj =>
                    {
                        await objectUpdater.UpdateAsync(obj);
                        // The callback first saves the object, then writes its current inheritable
                        // access records under its id, even when that list is empty.
                        await inheritableAccessUpdater.UpdateAsync(obj.Id, obj.Access.Where(x => x.Access.IsInheritable).ToList());
                    });
            }
        }
    }
}
