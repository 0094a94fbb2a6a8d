/*
 * Converts each object's old child id lists into Children entries that also carry the child's
 * TypeId. It then clears the old lists and writes back every object.
 */
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20151208 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20151208; }
        }

        public override async System.Threading.Tasks.Task UpdateMainAsync(System.Data.SQLite.SQLiteConnection connection)
        {
            var pool = connection.AsConnectionPool();
            using (var guidSelector = new ObjectsAllGuidsSelector(pool))
            using (var objectSelector = new ObjectSelectorOld(pool))
            using (var updater = new ObjectUpdaterOld(connection))
            {
                var objects = (await guidSelector.SelectAsync()).ToList();
                foreach(var objId in objects)
                {
                    var obj = await objectSelector.SelectAsync(objId);
                    // Ids from all of the old child lists are converted here.
                    foreach(var childId in obj.OldChildren.All())
                    {
                        var childObj = await objectSelector.SelectAsync(childId);
                        // A child id whose object no longer loads is dropped rather than copied.
                        if(childObj != null)
                        {
                            obj.Children.Add(new DChild
                            {
                                ObjectId = childId,
                                TypeId = childObj.TypeId
                            });
                        }
                    }
                    // Clearing keeps the old lists and Children from both being stored; the object
                    // is written even if it had no children.
                    obj.OldChildren.Clear();
                    await updater.UpdateAsync(obj);
                }
            }
        }
    }
}
