/*
 * Counts all famediator rows. COUNT(*) returns bigint, hence the cast to long, and an empty table
 * gives 0.
 */
using Npgsql;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector;

public class FAMediatorFilesCounter : DisposableCommandBase
{
	private const string COMMAND = "SELECT COUNT(*) FROM famediator";

	public FAMediatorFilesCounter(NpgsqlConnection connection) : base(connection, COMMAND)
	{
	}

	public async Task<long> CountAsync()
	{
		return (long)await _command.ExecuteScalarAsync();
	}
}
