/*
 * Marks version 20140630 and overrides nothing but Version.
 */
using System;
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    class S20140630 : UpdateDatabaseScript
    {
        public override long Version { get { return 20140630; } }


    }
}
