/*
 * Marks version 20140619 and overrides only Version, so script and pre-update behaviour come from
 * the base class.
 */
using Welletec.Pilot.Core;
using System;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    // ReSharper disable once InconsistentNaming
    class S20140619 : UpdateDatabaseScript
    {
        public override long Version { get { return 20140619; } }

    }
}
