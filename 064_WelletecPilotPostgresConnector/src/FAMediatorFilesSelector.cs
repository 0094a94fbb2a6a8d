/*
 * Returns the famediator rows for one fa_id as (FileId, ObjectId, FaId) tuples sorted by file_id.
 * The parameter is bound once in the constructor, and its value is replaced on each SelectAsync
 * call.
 */
using Npgsql;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector;

public class FAMediatorFilesSelector : DisposableCommandBase
{
	private const string COMMAND = "SELECT file_id, object_id, fa_id FROM famediator where fa_id = @fa_id ORDER BY file_id";
	private readonly NpgsqlParameter _paramFaId;

	public FAMediatorFilesSelector(NpgsqlConnection connection) : base(connection, COMMAND)
	{
		_paramFaId = new NpgsqlParameter { DbType = System.Data.DbType.Guid, ParameterName = "@fa_id" };
		_command.Parameters.Add(_paramFaId);
	}

	public async Task<IReadOnlyList<(Guid FileId, Guid ObjectId, Guid FaId)>> SelectAsync(Guid faId)
	{
		_paramFaId.Value = faId;
		using var reader = await _command.ExecuteReaderAsync();
		var result = new List<(Guid, Guid, Guid)>();
		while (await reader.ReadAsync())
		{
			// FaId in every tuple equals the faId argument, because the query filters on it. A
			// NULL in any column fails its Guid cast.
			result.Add(((Guid)reader["file_id"], (Guid)reader["object_id"], (Guid)reader["fa_id"]));
		}

		return result;
	}
}
