/*
 * Stops the upgrade when built with hasSchema true. It throws InvalidOperationException with text
 * formatted from the running assembly's file version and a fixed version string. Otherwise it
 * finishes without changing the database.
 */
using System;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20170615_ : DatabaseUpdateScript
    {
        private readonly bool _hasSchema;

        public S20170615_(bool hasSchema)
        {
            _hasSchema = hasSchema;
        }

        public override int PragmaToVersion => 20170615;

        public override Task UpdateMainAsync(SQLiteConnection connection)
        {
            if (_hasSchema)
            {
                var version = DatabaseUpgradeVersionExtension.GetCurrentAssemblyVersion().FileVersion;

                var message = DatabaseUpgradeVersionExtension.GetFormattedExceptionText(version, "22.5.0.38703");
                throw new InvalidOperationException(message);
            }
            return Task.CompletedTask;
        }
    }
}
