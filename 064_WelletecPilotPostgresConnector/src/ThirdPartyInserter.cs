/*
 * Stores or updates the link from an external identifier string to a message id in
 * third_party_info. The upsert makes the identifier act as a unique key: writing an identifier
 * that already exists replaces its messageId instead of failing.
 */
using System;
using System.Data;
using System.Threading.Tasks;


namespace Welletec.Pilot.PostgresConnector
{
    public class ThirdPartyInserter
        : DisposableCommandBase
    {
        private const string COMMAND =
            "insert INTO" +
            " third_party_info (third_party_info, messageId) " +
            "VALUES (@third_party_info, @messageId) " +
            "on conflict (third_party_info) do update set messageId = excluded.messageId;";

        private readonly Npgsql.NpgsqlParameter _paramMessageId;
        private readonly Npgsql.NpgsqlParameter _paramThirdPartyInfo;


        public ThirdPartyInserter(Npgsql.NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramMessageId = new Npgsql.NpgsqlParameter
            {
                DbType = DbType.Guid,
                ParameterName = "@messageId"
            };

            _paramThirdPartyInfo = new Npgsql.NpgsqlParameter
            {
                DbType = DbType.String,
                ParameterName = "@third_party_info"
            };

            _command.Parameters.Add(_paramMessageId);
            _command.Parameters.Add(_paramThirdPartyInfo);
        }

        public async Task InsertAsync(Guid messageId, string thirdPartyId)
        {
            _paramMessageId.Value = messageId;
            _paramThirdPartyInfo.Value = thirdPartyId;


            await _command.ExecuteNonQueryAsync();
        }
    }
}
