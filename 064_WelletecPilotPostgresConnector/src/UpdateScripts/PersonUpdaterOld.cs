/*
 * Upserts one person into the people table keyed by id, writing the login, a caller-supplied
 * password hash and the whole person serialized by ProtoSerializer as binary data. The four
 * parameters are created once and reused by every UpdateAsync call, so calls on one instance must
 * run one at a time.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Buffers;
using System.Data;
using System.IO;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts;

[Obsolete("Only for update scripts older than 20250511")]
public class PersonUpdaterOld : DisposableCommandBase
{
    /// <summary>
    /// On an id conflict, every non-key column is replaced by the incoming values. Writing the same
    /// person twice leaves one row in its latest state.
    /// </summary>
    private const string COMMAND = "INSERT INTO people (id, login, password, data) VALUES (@id, @login , @password, @data) " +
                                   "ON CONFLICT (id) DO UPDATE SET login = excluded.login, password = excluded.password, data = excluded.data";
    private readonly NpgsqlParameter _paramLogin;
    private readonly NpgsqlParameter _paramId;
    private readonly NpgsqlParameter _paramPassword;
    private readonly NpgsqlParameter _paramData;

    public PersonUpdaterOld(NpgsqlConnection connection)
        : base(connection, COMMAND)
    {
      _paramId = new NpgsqlParameter { DbType = DbType.Int32, ParameterName = "@id" };
      _paramLogin = new NpgsqlParameter { DbType = DbType.String, ParameterName = "@login" };
      _paramPassword = new NpgsqlParameter { DbType = DbType.String, ParameterName = "@password" };
      _paramData = new NpgsqlParameter { DbType = DbType.Binary, ParameterName = "@data" };
        _command.Parameters.Add(_paramId);
        _command.Parameters.Add(_paramLogin);
        _command.Parameters.Add(_paramPassword);
        _command.Parameters.Add(_paramData);
    }

    /// <summary>
    /// The hash comes in separately and is not read from the person. Callers such as the
    /// organisation unit recalculation first fetch the stored hash, so rewriting the row keeps the
    /// existing password.
    /// </summary>
    public async Task UpdateAsync(DPerson person, string hash)
    {
        _paramId.Value = person.Id;
        _paramLogin.Value = person.Login;
        _paramPassword.Value = hash;

        using var stream = new MemoryStream();
        ProtoSerializer.Serialize(stream, person);
        stream.Position = 0;
        _paramData.Value = stream.ToArray();

        await _command.ExecuteNonQueryAsync();
    }
}
