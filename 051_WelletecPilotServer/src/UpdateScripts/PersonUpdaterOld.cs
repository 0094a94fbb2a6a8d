/*
 * Upserts rows in people, each holding an id, a login, a password hash supplied by the caller and
 * the serialized person. One command with four named parameters is built in the constructor and
 * reused. Each UpdateAsync call rewrites the shared parameter values, so it must finish before the
 * next call starts. Dispose releases the command only; the connection stays with the caller.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    [Obsolete("Only for update scripts older than 20250511")]
    class PersonUpdaterOld : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramLogin;
        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramPassword;
        private readonly SQLiteParameter _paramData;

        public PersonUpdaterOld(SQLiteConnection connection)
        {
            // ON CONFLICT (id) updates the existing row in place instead of failing. SQLite needs
            // a primary key or unique index on id for this conflict target, or the statement
            // errors.
            _command = new SQLiteCommand(connection)
                       {
                           CommandText =
                               "INSERT INTO people (id, login, password, data) VALUES (@id, @login, @password, @data) ON CONFLICT (id) DO UPDATE SET login = excluded.login, password = excluded.password, data = excluded.data"
                       };
            _paramId = new SQLiteParameter { ParameterName = "@id", DbType = DbType.Int32 };
            _paramLogin = new SQLiteParameter { ParameterName = "@login", DbType = DbType.String };
            _paramPassword = new SQLiteParameter { ParameterName = "@password", DbType = DbType.String };
            _paramData = new SQLiteParameter { ParameterName = "@data", DbType = DbType.Binary };
            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramLogin);
            _command.Parameters.Add(_paramPassword);
            _command.Parameters.Add(_paramData);
        }

        public async Task UpdateAsync(DPerson person, string hash)
        {
            _paramId.Value = person.Id;
            _paramLogin.Value = person.Login;
            // The hash is stored exactly as given; this method does no hashing itself.
            _paramPassword.Value = hash;
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, person);
                stream.Position = 0;
                _paramData.Value = stream.ToArray();
            }
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
