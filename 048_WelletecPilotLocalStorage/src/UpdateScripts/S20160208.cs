/*
 * Supplies a script that creates the annotationCorrespondenceHistory table, keyed by a GUID with a
 * BLOB payload.
 */
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    class S20160208 : UpdateDatabaseScript
    {
        protected override string Script
        {
            get
            {
                return @"
CREATE TABLE [annotationCorrespondenceHistory] (
    [key] GUID PRIMARY KEY,
    [data] BLOB
);
";
            }
        }

        public override long Version
        {
            get { return 20160208; }
        }
    }
}
