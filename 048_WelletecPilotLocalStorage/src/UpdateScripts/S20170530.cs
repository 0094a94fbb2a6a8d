/*
 * Migration step for version 20170530 that sets LastChange on the global root object to -1 and
 * saves it.
 */
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal class S20170530 : UpdateDatabaseScript
    {
        public override long Version => 20170530;

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var selector = new ObjectSelector(connection))
            using (var objectUpdater = new ObjectUpdater(connection))
            {
                var globalRoot = selector.Select(DObject.GlobalRootId);
                // Without a stored global root the step writes nothing.
                if (globalRoot != null)
                {
                    globalRoot.LastChange = -1;
                    objectUpdater.Update(globalRoot);
                }
            }
        }
    }
}
