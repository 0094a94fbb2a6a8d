/*
 * Supplies the messages database's migrations to the shared DatabaseConnector logic. The creation
 * script is empty, so the tables come from the update scripts instead. GetUpdateSchema lists the
 * scripts and turns them into a long-keyed dictionary through GetSchema, and UpdateDatabase passes
 * that dictionary to the base overload.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using Welletec.Pilot.LocalStorage.Messages.UpdateScripts;
using Welletec.Pilot.LocalStorage.UpdateScripts;
using S20220210 = Welletec.Pilot.LocalStorage.Messages.UpdateScripts.S20220210;

namespace Welletec.Pilot.LocalStorage.Messages.Database
{
    class MessagesDatabaseConnector : DatabaseConnector
    {
        protected override string CreateDatabaseScript => "";

        protected override void UpdateDatabase()
        {
            Dictionary<long, UpdateDatabaseScript> updateSchema = GetUpdateSchema();
            UpdateDatabase(updateSchema);
        }

        internal static Dictionary<long, UpdateDatabaseScript> GetUpdateSchema()
        {
            // Inside this list, S20220210 resolves through the alias to the class in
            // Messages.UpdateScripts.
            var updateScripts = new List<UpdateDatabaseScript>
            {
                new S20180810(),
                new S20180824(),
                new S20200820(),
                new S20200923(),
                new S20201021(),
                new S20220210(),
                new S20221128()
            };
            return updateScripts.GetSchema();
        }
    }
}
