/*
 * Blocks the upgrade at schema step 20170615 for a database that already has a schema. It throws
 * InvalidOperationException with a message built from the running assembly's file version and
 * 22.5.0.38703. With no schema, the step completes at once and does nothing.
 */
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core.Extensions;

namespace Welletec.Pilot.Server.UpdateScripts
{
    /// <summary>
    /// Заблокированная на обновления версия сервера
    /// Последняя версия на момент блокировки 22.5.0.38703 (22.5)
    /// </summary>
    internal class S20170615_ : DatabaseUpdateScript
    {
        private readonly bool _hasSchema;

        public S20170615_(bool hasSchema) => _hasSchema = hasSchema;

        public override int PragmaToVersion => 20170615;

        public override Task UpdateMainAsync(SQLiteConnection connection)
        {
            if (!_hasSchema) return Task.CompletedTask;

            var assemblyVersion = DatabaseUpgradeVersionExtension.GetCurrentAssemblyVersion();
            var message = DatabaseUpgradeVersionExtension.GetFormattedExceptionText(assemblyVersion.FileVersion, "22.5.0.38703");

            throw new System.InvalidOperationException(message);
        }
    }
}
