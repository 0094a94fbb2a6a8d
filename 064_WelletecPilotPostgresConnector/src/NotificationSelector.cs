/*
 * Reads up to 150 notifications rows for one id and deserializes each data blob into a
 * DNotificationChangeset. The results come back in a new list, in the order the reader yields the
 * rows.
 */
using System.IO;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Npgsql;
using System.Data;
using System.Data.SqlTypes;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector;

public class NotificationSelector : DisposableCommandBase
{
	private const string COMMAND = "SELECT data FROM notifications WHERE id = @id LIMIT 150";
	private readonly NpgsqlParameter _paramId;

	public NotificationSelector(NpgsqlConnection connection) : base(connection, COMMAND)
	{
		_paramId = new NpgsqlParameter { DbType = DbType.Int32, ParameterName = "@id" };
		_command.Parameters.Add(_paramId);
	}

	public async Task<IReadOnlyList<DNotificationChangeset>> SelectAsync(int personId)
	{
		_paramId.Value = personId;
		using var reader = await _command.ExecuteReaderAsync();
		var result = new List<DNotificationChangeset>();
		while (await reader.ReadAsync())
		{
			// A NULL data column comes back as DBNull, not byte[], so the pattern test fails and
			// SqlNullValueException is thrown instead of a cast error. Any rows already read are
			// discarded.
			if (reader.GetValue(0) is not byte[] bytes)
				throw new SqlNullValueException();

			using var stream = new MemoryStream(bytes);
			var dtos = ProtoSerializer.Deserialize<DNotificationChangeset>(stream);
			result.Add(dtos);
		}

		return result;
	}
}
