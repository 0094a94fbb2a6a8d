/*
 * Returns every famediator row as a (FileId, ObjectId, FaId) tuple, ordered by file_id, reading
 * each column by name and casting it to Guid.
 */
using Npgsql;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector;

public class FAMediatorAllFilesSelector : DisposableCommandBase
{
	private const string COMMAND = "SELECT file_id, object_id, fa_id FROM famediator ORDER BY file_id";

	public FAMediatorAllFilesSelector(NpgsqlConnection connection) : base(connection, COMMAND)
	{
	}

	public async Task<IReadOnlyList<(Guid FileId, Guid ObjectId, Guid FaId)>> SelectAsync()
	{
		using var reader = await _command.ExecuteReaderAsync();
		var result = new List<(Guid, Guid, Guid)>();
		while (await reader.ReadAsync())
		{
			// A NULL in any of these columns fails its Guid cast.
			result.Add(((Guid)reader["file_id"], (Guid)reader["object_id"], (Guid)reader["fa_id"]));
		}

		return result;
	}
}
