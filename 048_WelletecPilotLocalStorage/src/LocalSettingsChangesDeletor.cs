/*
 * Removes local settings changes from [localsettingschanges] by their identity. One command and
 * one Guid parameter are reused across calls until Dispose.
 */
using System;
using System.Data;
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage
{
    class LocalSettingsChangesDeletor : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramIdentity;
        
        public LocalSettingsChangesDeletor(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "DELETE FROM [localsettingschanges] WHERE [identity] = ?"
            };
            _paramIdentity = new SQLiteParameter() { DbType = DbType.Guid };
            _command.Parameters.Add(_paramIdentity);
        }

        public void Delete(Guid identity)
        {
            // An identity with no matching row deletes nothing, and the call still completes
            // normally.
            _paramIdentity.Value = identity;
            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
