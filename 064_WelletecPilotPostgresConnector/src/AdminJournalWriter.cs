/*
 * Inserts one row into config.admin_events per ExecuteAsync call, using one reusable command whose
 * five parameters are created once in the constructor. Each call replaces only the parameter
 * values. The user name, ip and additional data first pass through JournalLimits.Normalize, and
 * the normalized copies are what get written. The event kind and date are taken straight from the
 * arguments. The caller supplies and owns the connection.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.Security;
using Npgsql;
using System;
using System.Data;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class AdminJournalWriter : IDisposable
    {
        private readonly NpgsqlCommand _command;
        private readonly NpgsqlParameter _paramUserName;
        private readonly NpgsqlParameter _paramIp;
        private readonly NpgsqlParameter _paramDate;
        private readonly NpgsqlParameter _paramEventKind;
        private readonly NpgsqlParameter _paramAdditional;

        public AdminJournalWriter(NpgsqlConnection connection)
        {
            // The id column is not listed, so this insert does not supply it.
            _command = new NpgsqlCommand()
            {
                CommandText = @"INSERT INTO config.admin_events (username, ip, server_date_time_utc, event_kind, additional_info) VALUES(
                              @username, @ip, @server_date_time, @event_kind, @additional_info)",
                Connection = connection
            };

            // The parameter objects are kept as fields so ExecuteAsync can set their values
            // without rebuilding the command.
            _paramUserName = new NpgsqlParameter() { DbType = DbType.String, ParameterName = "@username" };
            _paramIp = new NpgsqlParameter() { DbType = System.Data.DbType.String, ParameterName = "@ip" };
            _paramDate = new NpgsqlParameter() { DbType = System.Data.DbType.DateTime, ParameterName = "@server_date_time" };
            _paramEventKind = new NpgsqlParameter() { DbType = System.Data.DbType.Int32, ParameterName = "@event_kind" };
            _paramAdditional = new NpgsqlParameter() { DbType = System.Data.DbType.Binary, ParameterName = "additional_info" };

            _command.Parameters.Add(_paramUserName);
            _command.Parameters.Add(_paramIp);
            _command.Parameters.Add(_paramDate);
            _command.Parameters.Add(_paramEventKind);
            _command.Parameters.Add(_paramAdditional);
        }

        public async Task ExecuteAsync(AdminEventKind type, string userName, string ip, DateTime dateTime, byte[] additionalInfo)
        {
            // Normalize receives a DAdminAction built from the arguments. Only the UserName, Ip
            // and AdditionalInfo of its result are used afterwards.
            var normalized = JournalLimits.Normalize(new DAdminAction
            {
                EventKind = type,
                UserName = userName,
                Ip = ip,
                ServerDateTime = dateTime,
                AdditionalInfo = additionalInfo
            });
            userName = normalized.UserName;
            ip = normalized.Ip;
            additionalInfo = normalized.AdditionalInfo;

            // DBNull.Value stores SQL NULL, which AdminJournalLoader reads back as a null array.
            if (additionalInfo != null)
                _paramAdditional.Value = additionalInfo;
            else
                _paramAdditional.Value = DBNull.Value;

            _paramEventKind.Value = (int)type;
            _paramUserName.Value = userName;
            _paramIp.Value = ip;
            _paramDate.Value = dateTime;
            // Every call overwrites all five values before executing, so nothing carries over from
            // a previous event.
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
