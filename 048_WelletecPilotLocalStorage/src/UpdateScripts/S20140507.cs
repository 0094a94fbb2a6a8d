/*
 * Declares version 20140507 without any script or pre-update step of its own.
 */
using Welletec.Pilot.Core;
using System;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    class S20140507 : UpdateDatabaseScript
    {

        public override long Version { get { return 20140507; } }

    }
}
