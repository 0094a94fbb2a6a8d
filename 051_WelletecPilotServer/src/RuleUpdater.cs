/*
 * Saves a rule into the rules table on the connection passed to the constructor. The row is keyed
 * by the rule's Id, with its Dto serialized by ProtoSerializer into the description column.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server;

internal class RuleUpdater : IDisposable
{
    private readonly SQLiteCommand _command;
    private readonly SQLiteParameter _paramId;
    private readonly SQLiteParameter _paramDescription;

    public RuleUpdater(SQLiteConnection connection)
    {
        // Despite its name, description receives the binary serialized rule, which RuleSelector
        // and RulesAllSelector read back as a DRule. REPLACE overwrites an existing rule with the
        // same id when id is unique.
        _command = new SQLiteCommand(connection) { CommandText = "REPLACE INTO [rules] (id, description) VALUES (?, ?)" };
        _paramId = new SQLiteParameter { DbType = DbType.Guid };
        _paramDescription = new SQLiteParameter { DbType = DbType.Binary };
        _command.Parameters.Add(_paramId);
        _command.Parameters.Add(_paramDescription);
    }

    public async Task UpdateAsync(INRule obj)
    {
        _paramId.Value = obj.Id;

        using (var stream = new MemoryStream())
        {
            ProtoSerializer.Serialize(stream, obj.Dto);
            stream.Position = 0;
            _paramDescription.Value = stream.ToArray();
        }

        await _command.ExecuteNonQueryAsync();
    }

    public void Dispose()
    {
        _command.Dispose();
    }
}
