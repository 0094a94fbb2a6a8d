/*
 * Migration step for version 20170420 that rewrites objects holding unsigned signature requests.
 * It enumerates stored objects with a limit of 10000 and keeps those whose current file snapshot
 * has a file with a request that has no signs. Each such object goes through the core S20170420
 * UpdateObject and is then saved.
 */
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    public class S20170420 : UpdateDatabaseScript
    {
        private const int LIMIT = 10000;

        public override long Version => 20170420;

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var selector = new ObjectsAllSelectorLimit(connection))
            using (var guidsSelector = new ObjectsAllGuidsSelector(connection))
            using (var updater = new ObjectUpdater(connection))
            {
                // An object qualifies if at least one request on any file has an empty Signs
                // collection. Objects whose requests are all signed, or that have no requests, are
                // not written.
                foreach (var obj in selector.EnumerateToUpdate(guidsSelector, CancellationToken.None, LIMIT).Where(
                    o => o.ActualFileSnapshot.Files.Any(
                        file => file.SignatureRequests.Any(
                            x => !x.Signs.Any()))))
                {
                    Welletec.Pilot.Core.UpdateScripts.S20170420.UpdateObject(obj);
                    updater.Update(obj);
                }
            }
        }
    }
}
