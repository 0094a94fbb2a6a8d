using System;
using System.Data.Common;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Messages
{
    class ChatUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramName;
        private readonly SQLiteParameter _paramDescription;
        private readonly SQLiteParameter _paramCreatorId;
        private readonly SQLiteParameter _paramType;
        private readonly SQLiteParameter _paramCreationDateUtc;

        public ChatUpdater(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "REPLACE INTO [chats] (id, name, description, [creator_id], [type], [creation_date_utc] ) VALUES (@id, @name, @description, @creatorId, @type, @creationDateUtc)"
            };

            _paramId = new SQLiteParameter()
            {
                DbType = System.Data.DbType.Guid,
                ParameterName = "@id"
            };

            _paramName = new SQLiteParameter()
            {
                DbType = System.Data.DbType.String,
                ParameterName = "@name"
            };

            _paramDescription = new SQLiteParameter()
            {
                DbType = System.Data.DbType.String,
                ParameterName = "@description"
            };

            _paramCreatorId = new SQLiteParameter()
            {
                DbType = System.Data.DbType.Int32,
                ParameterName = "@creatorId"
            };

            _paramType = new SQLiteParameter()
            {
                DbType = System.Data.DbType.Int32,
                ParameterName = "@type"
            };

            _paramCreationDateUtc = new SQLiteParameter()
            {
                DbType = System.Data.DbType.DateTime,
                ParameterName = "@creationDateUtc"
            };

            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramName);
            _command.Parameters.Add(_paramDescription);
            _command.Parameters.Add(_paramCreatorId);
            _command.Parameters.Add(_paramType);
            _command.Parameters.Add(_paramCreationDateUtc);
        }

        public async Task ExecuteAsync(DChat obj)
        {
            _paramId.Value = obj.Id;
            _paramName.Value = obj.Name;
            _paramDescription.Value = obj.Description;
            _paramCreatorId.Value = obj.CreatorId;
            _paramType.Value = obj.Type;
            _paramCreationDateUtc.Value = obj.CreationDateUtc;
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
