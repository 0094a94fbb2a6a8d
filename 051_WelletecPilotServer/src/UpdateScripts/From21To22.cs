/*
 * Writes a single object under DObject.TaskRootId with zero creator, type and last-change values
 * and the current UTC creation time. It has one access entry for key 0 that combines the Editor,
 * Read and Reject levels, with DateTime.MaxValue as its time value.
 */
using System;
using System.Data.SQLite;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server.UpdateScripts
{
    static class From21To22
    {
        public const string UPDATE = @"
PRAGMA user_version = 20141216;
";
        public static void PreUpdate(SQLiteConnection connection)
        {
            using (var updater = new ObjectUpdater(connection))
            {
                var root = new DObject
                {
                    Id = DObject.TaskRootId,
                    CreatorId = 0,
                    LastChange = 0,
                    TypeId = 0,
                    Created = DateTime.UtcNow,
                };
                root.Access.Add(0, new Access(AccessLevel.Editor | AccessLevel.Read | AccessLevel.Reject, DateTime.MaxValue, true, false));
                updater.Update(root);
            }
        }
    }
}
