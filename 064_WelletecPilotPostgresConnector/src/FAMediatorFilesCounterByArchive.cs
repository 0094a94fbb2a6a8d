/*
 * Counts the famediator rows whose fa_id equals the given Guid, returning 0 when none match.
 */
using Npgsql;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector;

public class FAMediatorFilesCounterByArchive : DisposableCommandBase
{
	private const string COMMAND = "SELECT COUNT(*) FROM famediator WHERE fa_id = @id";

	private readonly NpgsqlParameter _paramToFaId;

	public FAMediatorFilesCounterByArchive(NpgsqlConnection connection) : base(connection, COMMAND)
	{
		_paramToFaId = new NpgsqlParameter
		{
			DbType = System.Data.DbType.Guid,
			ParameterName = "@id"
		};
	}

	public async Task<long> CountAsync(Guid toFaId)
	{
		_paramToFaId.Value = toFaId;
		// The parameter is attached on the first call instead of in the constructor. Later calls
		// find it already present, so only its value changes.
		if (!_command.Parameters.Contains(_paramToFaId))
			_command.Parameters.Add(_paramToFaId);
		return (long)await _command.ExecuteScalarAsync();
	}
}
