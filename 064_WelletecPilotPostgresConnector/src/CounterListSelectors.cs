/*
 * Holds two parameterless readers over the counters table: one returns each name value as a
 * string, and the other deserializes each data blob into a DCounter through ProtoSerializer. Both
 * build a fresh list on every call and return it empty when the table has no rows.
 */
using System.IO;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Npgsql;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector;

public class CounterNamesSelector : DisposableCommandBase
{
	private const string COMMAND = """SELECT "name" FROM counters""";

	public CounterNamesSelector(NpgsqlConnection connection) : base(connection, COMMAND)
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

public class CounterAllSelector : DisposableCommandBase
{
	private const string COMMAND = """SELECT "data" FROM counters""";

	public CounterAllSelector(NpgsqlConnection connection) : base(connection, COMMAND)
	{
	}

	public async Task<IReadOnlyList<DCounter>> SelectAsync()
	{
		using var reader = await _command.ExecuteReaderAsync();
		var result = new List<DCounter>();

		while (await reader.ReadAsync())
		{
			// A NULL data column arrives as DBNull and fails this byte[] cast with an
			// InvalidCastException.
			result.Add(Deserialize((byte[])reader.GetValue(0)));
		}

		return result;
	}

	private DCounter Deserialize(byte[] bytes)
	{
		using var stream = new MemoryStream(bytes);

		return ProtoSerializer.Deserialize<DCounter>(stream);
	}
}
