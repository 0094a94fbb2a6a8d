/*
 * Rewrites the serialized data and last_change of one existing row in the objects table. The
 * constructor prepares a single UPDATE command with named parameters. Each UpdateAsync call
 * overwrites those shared parameter values, so calls on one instance must be awaited one at a
 * time.
 */
using System.Data;
using System.IO;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.Core;
using System.Linq;
using System.Data.Common;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Messages;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class ObjectUpdaterWithLastChange : System.IDisposable
    {
        private readonly System.Data.SQLite.SQLiteCommand _command;
        private readonly System.Data.SQLite.SQLiteParameter _paramId;
        private readonly System.Data.SQLite.SQLiteParameter _paramData;
        private readonly System.Data.SQLite.SQLiteParameter _paramLastChange;

        public ObjectUpdaterWithLastChange(System.Data.SQLite.SQLiteConnection connection)
        {
            _command = new System.Data.SQLite.SQLiteCommand(connection)
            {
                CommandText = "UPDATE objects set data = @data, last_change = @last_change WHERE id = @id;"
            };
            _paramId = new System.Data.SQLite.SQLiteParameter()
            {
                DbType = System.Data.DbType.Guid,
                ParameterName = "@id"
            };
            _paramData = new System.Data.SQLite.SQLiteParameter()
            {
                DbType = System.Data.DbType.Binary,
                ParameterName = "@data"
            };
            _paramLastChange = new System.Data.SQLite.SQLiteParameter()
            {
                DbType = System.Data.DbType.Int64,
                ParameterName = "@last_change"
            };

            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramData);
            _command.Parameters.Add(_paramLastChange);
        }

        public async Task UpdateAsync(INObject obj)
        {
            // An id with no matching row updates nothing and raises no error, since the
            // affected-row count is not checked.
            _paramId.Value = obj.Id;
            _paramLastChange.Value = obj.LastChange;
            using (var stream = new MemoryStream())
            {
                // The object's Dto is stored as the bytes ProtoSerializer writes; ToArray copies
                // the whole buffer regardless of the stream position.
                ProtoSerializer.Serialize(stream, obj.Dto);
                stream.Position = 0;
                _paramData.Value = stream.ToArray();
            }
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            // Only the command is released; the connection stays open and belongs to the caller.
            _command.Dispose();
        }
    }
}
