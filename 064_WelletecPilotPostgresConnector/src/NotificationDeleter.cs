/*
 * Deletes the notifications rows whose id equals the given int. The argument, named personId, goes
 * straight into the @id parameter, and a missing row is not reported.
 */
using Npgsql;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector;

public class NotificationDeleter : DisposableCommandBase
{
	private const string COMMAND = "DELETE FROM notifications WHERE id = @id";
	private readonly NpgsqlParameter _paramId;

	public NotificationDeleter(NpgsqlConnection connection) : base(connection, COMMAND)
	{
		_paramId = new NpgsqlParameter { DbType = System.Data.DbType.Int32, ParameterName = "@id" };
		_command.Parameters.Add(_paramId);
	}

	public async Task DeleteAsync(int personId)
	{
		_paramId.Value = personId;
		await _command.ExecuteNonQueryAsync();
	}
}
