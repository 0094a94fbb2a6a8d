/*
 * Returns the key of every settings row, with no filter and no ORDER BY, as a new list that is
 * empty when the table has no rows.
 */
using Welletec.Pilot.DataClasses;
using Npgsql;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector;

public class SettingsAllKeysSelector : DisposableCommandBase
{
	private const string COMMAND = """SELECT "key" FROM settings""";

	public SettingsAllKeysSelector(NpgsqlConnection connection) : base(connection, COMMAND)
	{
	}

	public async Task<IReadOnlyList<string>> SelectAsync()
	{
		using var reader = await _command.ExecuteReaderAsync();
		var result = new List<string>();
		while (await reader.ReadAsync())
			result.Add(reader.GetString(0));
		return result;
	}
}
