/*
 * Looks up the message id that ThirdPartyInserter stored in third_party_info for an external
 * identifier string.
 */
using Npgsql;
using System.Data;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class ThirdPartySelector
        : DisposableCommandBase
    {
        private const string COMMAND =
            "SELECT messageId " +
            " FROM " +
            " third_party_info WHERE third_party_info = @third_party_info;";

        private readonly NpgsqlParameter _paramThirdPartyInfo;

        public ThirdPartySelector(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramThirdPartyInfo = new NpgsqlParameter
            {
                DbType = DbType.String,
                ParameterName = "@third_party_info"
            };

            _command.Parameters.Add(_paramThirdPartyInfo);
        }

        public async Task<System.Guid> SelectAsync(string thirdPartyId)
        {
            _paramThirdPartyInfo.Value = thirdPartyId;
            using (var reader = await _command.ExecuteReaderAsync())
            {
                if (! await reader.ReadAsync())
                    return System.Guid.Empty;

                // Only the first row is read; the unique key that ThirdPartyInserter's ON CONFLICT
                // depends on allows at most one.
                return (System.Guid)reader["messageId"];
            }
        }
    }
}
