/*
 * Update script to version 20141216 that writes the task root object through the old-style object
 * updater. The object has the fixed DObject.TaskRootId, and its creator, type and change stamp are
 * all zero.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20141216 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20141216; }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var updater = new ObjectUpdaterOld(connection))
            {
                var root = new DObject { Id = DObject.TaskRootId, CreatorId = 0, LastChange = 0, TypeId = 0, Created = DateTime.UtcNow };
                // The one access record carries NoAccess as a Grant, uses DateTime.MaxValue as its
                // date, and has ToDescendant inheritance.
                root.Access.AddDistinct(new AccessRecord(0, 0, Guid.Empty, new Access(AccessLevel.NoAccess, DateTime.MaxValue, AccessInheritance.ToDescendant, AccessType.Grant)));
                await updater.UpdateAsync(root);
            }
        }
    }
}
