/*
 * Supplies the local storage database's creation script and the ordered chain of update scripts
 * that migrate an existing database. UpdateDatabase first checks whether a schema is already
 * present, builds a version-keyed script map through GetUpdateSchema, and hands that map to an
 * inherited UpdateDatabase overload. GetUpdateSchema lists every update script in sequence, and
 * GetSchema keys each one by the version of the script before it, so the list order decides which
 * script follows which.
 */
using Welletec.Pilot.LocalStorage.UpdateScripts;
using System.Collections.Generic;

namespace Welletec.Pilot.LocalStorage
{
    class LocalStorageDatabaseConnector : DatabaseConnector
    {
        #region Overrides of DatabaseConnector

        protected override string CreateDatabaseScript
        {
            get
            {
                // Creates four tables, each storing its payload as a BLOB: objects and
                // localchangesets are keyed by GUID (id and identity), while changesets and
                // metadata are keyed by INTEGER id.
                return @"
CREATE TABLE [objects] (
    [id] GUID PRIMARY KEY,
    [data] BLOB
);

CREATE TABLE [changesets] (
    [id] INTEGER PRIMARY KEY,
    [data] BLOB
);

CREATE TABLE [metadata] (
    [id] INTEGER PRIMARY KEY,
    [data] BLOB
);

CREATE TABLE [localchangesets] (
    [identity] GUID PRIMARY KEY,
    [data] BLOB
);

";
            }
        }

        protected override void UpdateDatabase()
        {
            // The schema check must run before building the map, because its result is passed into
            // one of the scripts.
            var hasSchema = HasSchema();
            var schema = GetUpdateSchema(hasSchema);
            UpdateDatabase(schema);
        }

        #endregion

        /// <summary>
        /// The entry at key v is the script that follows version v, and the first script sits under
        /// key 0.
        /// </summary>
        internal static Dictionary<long, UpdateDatabaseScript> GetUpdateSchema(bool hasSchema)
        {
            // The order here is the upgrade order: moving or inserting an entry changes which
            // script runs after which version. S20170615_ is the only script that receives
            // hasSchema.
            var scripts = new List<UpdateDatabaseScript> {
                    new S1(),
                    new S2(),
                    new S3(),
                    new S20140507(),
                    new S20140618(),
                    new S20140619(),
                    new S201406191(),
                    new S20140620(),
                    new S20140623(),
                    new S20140630(),
                    new S20140801(),
                    new S20140827(),
                    new S20141014(),
                    new S20141112(),
                    new S20141226(),
                    new S20150122(),
                    new S20150325(),
                    new S20150610(),
                    new S20150731(),
                    new S20150804(),
                    new S20150827(),
                    new S20150925(),
                    new S20150929(),
                    new S20151007(),
                    new S20151123(),
                    new S20151208(),
                    new S20160208(),
                    new S20160310(),
                    new S20160412(),
                    new S20160513(),
                    new S20160711(),
                    new S20160722(),
                    new S20160920(),
                    new S20170323(),
                    new S20170401(),
                    new S20170407(),
                    new S20170420(),
                    new S20170518(),
                    new S20170530(),
                    new S20170615_(hasSchema),
                    new S20170620(),
                    new S20171010(),
                    new S20171124(),
                    new S20171211(),
                    new S20180406(),
                    new S20180416(),
                    new S20180717(),
                    new S20180811(),
                    new S20180911(),
                    new S20181024(),
                    new S20181102(),
                    new S20190514(),
                    new S20190524(),
                    new S20190715(),
                    new S20190828(),
                    new S20191028(),
                    new S20200204(),
                    new S20200217(),
                    new S20200723(),
                    new S20200727(),
                    new S20200910(),
                    new s20210405(),
                    new S20210806(),
                    new S20210903(),
                    new S20210921(),
                    new S20211125(),
                    new S20220210(),
                    new S20220315(),
                    new S20230116_FileAndFolderAtrName(),
                    new S20241208_OrgUnitParentId(),
                    new S20260120_Markups(),
                    new S20260213_Markups_For_Initiator(),
                    new S20260415_HistoryPositions()
                };

            return scripts.GetSchema();
        }
    }
}
