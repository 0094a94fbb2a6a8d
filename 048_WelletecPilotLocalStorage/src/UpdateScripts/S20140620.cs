/*
 * Marks version 20140620; only Version is overridden, so all other behaviour comes from
 * UpdateDatabaseScript.
 */
using Welletec.Pilot.Core;
using System;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    // ReSharper disable once InconsistentNaming
    class S20140620 : UpdateDatabaseScript
    {
        public override long Version { get { return 20140620; } }


    }
}
