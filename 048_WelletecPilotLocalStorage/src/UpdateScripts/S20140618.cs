/*
 * Marks version 20140618 and overrides only Version, so everything else comes from the base class.
 */
using System;
using System.Data.SQLite;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    class S20140618 : UpdateDatabaseScript
    {
        public override long Version { get { return 20140618; } }



    }
}
