/*
 * Returns the key column of every settings row whose key begins with an uppercase O, since LIKE is
 * case-sensitive in PostgreSQL. The list is empty when no key matches.
 */
using Welletec.Pilot.DataClasses;
using Npgsql;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector;

public class CommonSettingsKeysSelector : DisposableCommandBase
{
	private const string COMMAND = """SELECT "key" FROM settings WHERE key LIKE 'O%'""";

	public CommonSettingsKeysSelector(NpgsqlConnection connection) : base(connection, COMMAND)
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
