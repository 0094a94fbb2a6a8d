/*
 * Stores a counter in the counters table under its Name, with the whole DCounter serialized by
 * ProtoSerializer as the data blob. The command runs on the connection passed to the constructor.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server;

internal class CounterUpdater : IDisposable
{
    private readonly SQLiteCommand _command;
    private readonly SQLiteParameter _paramName;
    private readonly SQLiteParameter _paramData;

    public CounterUpdater(SQLiteConnection connection)
    {
        // The parameters are positional, so they must be added in the (name, data) column order;
        // swapping the two Add calls would store the blob as the name.
        _command = new SQLiteCommand(connection) { CommandText = "REPLACE INTO [counters] (name, data) VALUES (?, ?)" };
        _paramName = new SQLiteParameter { DbType = DbType.String };
        _paramData = new SQLiteParameter { DbType = DbType.Binary };
        _command.Parameters.Add(_paramName);
        _command.Parameters.Add(_paramData);
    }

    public async Task UpdateAsync(DCounter counter)
    {
        _paramName.Value = counter.Name;
        _paramData.Value = Serialize(counter);

        await _command.ExecuteNonQueryAsync();
    }

    public void Dispose()
    {
        _command.Dispose();
    }

    /// <summary>
    /// This method is virtual, so a subclass can replace the encoding.
    /// </summary>
    protected virtual byte[] Serialize(DCounter counter)
    {
        using (var stream = new MemoryStream())
        {
            ProtoSerializer.Serialize(stream, counter);
            return stream.ToArray();
        }
    }
}
