/*
 * Loads one rule by id directly on the connection passed to the constructor, unlike the pooled
 * RulesAllSelector. The description column holds the serialized rule as a blob, which
 * ProtoSerializer decodes into a DRule.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server;

internal class RuleSelector : IDisposable
{
    private readonly SQLiteCommand _command;
    private readonly SQLiteParameter _paramId;

    public RuleSelector(SQLiteConnection connection)
    {
        _command = new SQLiteCommand(connection) { CommandText = "SELECT description FROM [rules] WHERE id = ?" };
        _paramId = new SQLiteParameter { DbType = DbType.Guid };
        _command.Parameters.Add(_paramId);
    }

    public async Task<DRule> SelectAsync(Guid id)
    {
        _paramId.Value = id;

        using (var reader = await _command.ExecuteReaderAsync())
        {
            // An unknown id returns null.
            if (!await reader.ReadAsync())
                return null;

            // A row whose description is NULL or not a blob is raised as SqlNullValueException.
            if (reader.GetValue(0) is not byte[] bytes)
                throw new SqlNullValueException();

            using (var stream = new MemoryStream(bytes))
                return ProtoSerializer.Deserialize<DRule>(stream);
        }
    }

    public void Dispose()
    {
        _command.Dispose();
    }
}
