/*
 * Migration step for version 20170615 that refuses to upgrade a database that already has a
 * schema. Built with hasSchema false, it does nothing. Otherwise it formats a message from the
 * running assembly's file version and a fixed version string and throws InvalidOperationException,
 * which stops the update.
 */
using System;
using System.Data.SQLite;
using Welletec.Pilot.Server.UpdateScripts;
using static Welletec.Pilot.Core.Extensions;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal class S20170615_ : UpdateDatabaseScript
    {
        private readonly bool _hasSchema;

        public S20170615_(bool hasSchema)
        {
            _hasSchema = hasSchema;
        }

        public override long Version => 20170615;

        public override void PreUpdate(SQLiteConnection connection)
        {
            // A database without a schema passes this step untouched.
            if (!_hasSchema)
                return;

            var currentAssemblyVersion = DatabaseUpgradeVersionExtension.GetCurrentAssemblyVersion();

            var exceptionText = DatabaseUpgradeVersionExtension.GetFormattedExceptionText(currentAssemblyVersion.FileVersion, "22.5.0.38703");
            throw new InvalidOperationException(exceptionText);
        }
    }
}
