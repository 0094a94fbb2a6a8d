using System.Collections.Generic;
using Welletec.Pilot.LocalStorage.UpdateScripts;

namespace Welletec.Pilot.LocalStorage.Cache
{
    /// <summary>
    /// Opens the file storage database that sits beside the local storage database (the same name
    /// with ".files.dbp"): file info and object info rows, then its own upgrade scripts, which
    /// read the local storage database beside it.
    /// </summary>
    class FileStorageDatabaseConnector : DatabaseConnector
    {
        #region Overrides of DatabaseConnector

        protected override string CreateDatabaseScript
        {
            get
            {
                return @"
CREATE TABLE [fileinfo] (
    [id] GUID PRIMARY KEY,
    [data] BLOB
);

CREATE TABLE [objectinfo] (
    [id] GUID PRIMARY KEY,
    [data] BLOB
);

";
            }
        }

        protected override void UpdateDatabase()
        {
            UpdateDatabase(GetUpdateSchema());
        }

        #endregion

        internal static Dictionary<long, UpdateDatabaseScript> GetUpdateSchema()
        {
            var scripts = new List<UpdateDatabaseScript>
            {
                new S20160819(),
                new S20160907(),
                new S20170330(),
                new S20180523()
            };

            return scripts.GetSchema();
        }
    }
}
