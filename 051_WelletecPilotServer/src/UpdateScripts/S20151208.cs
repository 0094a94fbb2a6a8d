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

        public override void UpdateMain(System.Data.SQLite.SQLiteConnection connection)
        {
            var pool = connection.AsConnectionPool();
            using (var guidSelector = new ObjectsAllGuidsSelector(pool))
            using (var objectSelector = new ObjectSelector(pool))
            using (var updater = new ObjectUpdater(connection))
            {
                var objects = guidSelector.Select().ToList();
                foreach(var objId in objects)
                {
                    var obj = objectSelector.Select(objId);
                    // Children whose objects no longer exist are dropped rather than carried over.
                    foreach(var childId in obj.OldChildren.All())
                    {
                        var childObj = objectSelector.Select(childId);
                        if(childObj != null)
                        {
                            obj.Children.Add(new DChild
                            {
                                ObjectId = childId,
                                TypeId = childObj.TypeId
                            });
                        }
                    }
                    // OldChildren is emptied so the new Children list is the only link set, and
                    // every object is saved.
                    obj.OldChildren.Clear();
                    updater.Update(obj);
                }
            }
        }
    }
}
