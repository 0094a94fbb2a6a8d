/*
 * Reports version 20140619 and overrides only Version, so it takes its script and pre-update
 * behaviour from the base class.
 */
using Welletec.Pilot.Core;
using System;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    // ReSharper disable once InconsistentNaming
    class S201406191 : UpdateDatabaseScript
    {
        public override long Version { get { return 20140619; } }


    }
}
