/*
 * Fetches the data blob stored under one settings key and deserializes it into a
 * DSettingsCollection, or returns null when no row has that key.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Npgsql;
using System.Data;
using System.Data.SqlTypes;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Welletec.Pilot.PostgresConnector;

public class SettingsSelector : DisposableCommandBase
{
	private const string COMMAND = "SELECT data FROM settings WHERE key = @key";
	private readonly NpgsqlParameter _paramKey;

	public SettingsSelector(NpgsqlConnection connection) : base(connection, COMMAND)
	{
		_paramKey = new NpgsqlParameter
		{
			DbType = DbType.String,
			ParameterName = "@key"
		};
		_command.Parameters.Add(_paramKey);
	}

	public async Task<DSettingsCollection> SelectAsync(string key)
	{
		_paramKey.Value = key;
		using var reader = await _command.ExecuteReaderAsync();
		// Only the first row is read. A missing key yields null rather than an empty collection,
		// so callers must check for null.
		if (!await reader.ReadAsync())
		{
			return null;
		}

		if (reader.GetValue(0) is not byte[] bytes)
			throw new SqlNullValueException();

		using var stream = new MemoryStream(bytes);
		return ProtoSerializer.Deserialize<DSettingsCollection>(stream);
	}
}
