/*
 * Returns one page of external tasks, newest first, filtered by an optional type, an optional
 * initiator and a required creation-date range. The constructor attaches the parameters to the
 * base command once. SelectAsync sets them, runs the query and maps each row through
 * ExternalTaskSelector.FillExternalTask, which keeps the row mapping in one place.
 */
using Welletec.Pilot.DataClasses;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class ExternalTaskListSelector : DisposableCommandBase
    {
        private readonly NpgsqlParameter _paramType;
        private readonly NpgsqlParameter _paramDateCreatedStart;
        private readonly NpgsqlParameter _paramDateCreatedEnd;
        private readonly NpgsqlParameter _paramInitiatorId;
        private readonly NpgsqlParameter _paramLimit;
        private readonly NpgsqlParameter _paramOffset;
        private const string COMMAND = "SELECT * FROM external_tasks "
                                        + "WHERE (@type is null or \"type\" = @type) "
                                        + "and (date_created between @date_created_start and @date_created_end) "
                                        + "and(@initiator_id is null or initiator_id = @initiator_id) "
                                        + "ORDER BY date_created DESC "
                                        + "LIMIT @limit OFFSET @offset";


        public ExternalTaskListSelector(NpgsqlConnection connection)
            : base(connection, COMMAND) 
        {
            _paramType =  new NpgsqlParameter("@type", DbType.String);
            _command.Parameters.Add(_paramType);

            _paramDateCreatedStart = new NpgsqlParameter("@date_created_start", DbType.DateTime);
            _command.Parameters.Add(_paramDateCreatedStart);

            _paramDateCreatedEnd = new NpgsqlParameter("@date_created_end", DbType.DateTime);
            _command.Parameters.Add(_paramDateCreatedEnd);

            _paramInitiatorId = new NpgsqlParameter("@initiator_id", DbType.Int32);
            _command.Parameters.Add(_paramInitiatorId);

            _paramLimit = new NpgsqlParameter { DbType = DbType.Int32, ParameterName = "@limit" };
            _command.Parameters.Add(_paramLimit);

            _paramOffset = new NpgsqlParameter { DbType = DbType.Int32, ParameterName = "@offset" };
            _command.Parameters.Add(_paramOffset);
        }

        public async Task<List<DExternalTask>> SelectAsync(string type, int? initiatorId, DateTime dateCreatedStart, DateTime dateCreatedEnd, int limit, int offset)
        {
            // A null initiator is sent as DBNull, so the query skips the initiator filter.
            if (initiatorId != null)
            {
                _paramInitiatorId.Value = initiatorId;
            }
            else
            {
                _paramInitiatorId.Value = DBNull.Value;
            }

            // Both null and empty type switch the type filter off; an empty string never reaches
            // the query as a value.
            _paramType.Value = string.IsNullOrEmpty(type) ? DBNull.Value : type;
            _paramDateCreatedStart.Value = dateCreatedStart;
            _paramDateCreatedEnd.Value = dateCreatedEnd;
            _paramLimit.Value = limit;
            _paramOffset.Value = offset;

            using (var reader = await _command.ExecuteReaderAsync())
            {
                var result = new List<DExternalTask>();
                // Rows are added in the order the query returns them, so the list keeps the
                // newest-first order.
                while (await reader.ReadAsync())
                {
                    result.Add(ExternalTaskSelector.FillExternalTask(reader));
                }
                return result;
            }
        }
    }
}
