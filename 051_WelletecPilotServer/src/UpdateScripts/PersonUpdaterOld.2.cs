/*
 * Upserts rows in the people table: id, login, the password hash supplied by the caller, and the
 * person serialised by ProtoSerializer. The constructor builds one command with shared parameters,
 * and each UpdateAsync reuses it, so calls on one instance must not overlap; Dispose releases the
 * command.
 */
using System.Data;
using System.Data.SQLite;
using System;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts;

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
        // On a conflict on id, the existing row is updated in place from the excluded values,
        // rather than being deleted and reinserted as REPLACE would do.
        var sqlScript = "INSERT INTO people (id, login, password, data) VALUES (@id, @login, @password, @data) ON CONFLICT (id) DO UPDATE SET login = excluded.login, password = excluded.password, data = excluded.data";
        _command = new SQLiteCommand(connection) { CommandText = sqlScript };
        _paramId = new SQLiteParameter
        {
            ParameterName = "@id",
            DbType = DbType.Int32
        };
        _paramLogin = new SQLiteParameter
        {
            ParameterName = "@login",
            DbType = DbType.String
        };
        _paramPassword = new SQLiteParameter
        {
            ParameterName = "@password",
            DbType = DbType.String
        };
        _paramData = new SQLiteParameter
        {
            ParameterName = "@data",
            DbType = DbType.Binary
        };
        // The parameters are named, so the order in which they are added does not matter.
        _command.Parameters.Add(_paramId);
        _command.Parameters.Add(_paramLogin);
        _command.Parameters.Add(_paramPassword);
        _command.Parameters.Add(_paramData);
    }

    public async Task UpdateAsync(DPerson person, string hash)
    {
        _paramId.Value = person.Id;
        _paramLogin.Value = person.Login;
        // The hash is stored exactly as given; this class does no hashing of its own.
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
