using System.Data.SQLite;
using Welletec.Pilot.LocalStorage.UpdateScripts;

namespace Welletec.Pilot.LocalStorage.Messages.UpdateScripts
{
    /// <summary>
    /// Adds the viewer-only flag of chat members (Core's S20200923).
    /// </summary>
    class S20200923 : UpdateDatabaseScript
    {
        public override long Version => 20200923;

        public override void PreUpdate(SQLiteConnection connection)
        {
            Welletec.Pilot.Core.UpdateScripts.S20200923.UpdateAsync(connection).GetAwaiter().GetResult();
        }
    }
}
