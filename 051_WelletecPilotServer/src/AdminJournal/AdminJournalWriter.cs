/*
 * Inserts one row per admin event through one prepared INSERT command. Its five parameters are
 * created once and refilled on every call. ExecuteAsync first passes the values through
 * JournalLimits.Normalize and stores the bounded user name, ip and additional blob, while the
 * event kind and date are written as given. This class does no locking itself, and AdminJournal
 * calls it only while holding its write lock.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.Security;

namespace Welletec.Pilot.Server.AdminJournal
{
    class AdminJournalWriter : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramUserName;
        private readonly SQLiteParameter _paramIp;
        private readonly SQLiteParameter _paramDate;
        private readonly SQLiteParameter _paramEventKind;
        private readonly SQLiteParameter _paramAdditional;

        public AdminJournalWriter(SQLiteConnection connection)
        {
            // The command is bound to the connection once, and only the parameter values change
            // between executions.
            _command = new SQLiteCommand(connection)
            {
                CommandText =
                    @"INSERT INTO [admin_events] ([username], [ip], [server_date_time_utc], [event_kind], [additional_info]) VALUES(
                              @username, @ip, @server_date_time, @event_kind, @additional_info)"
            };
            _paramUserName = new SQLiteParameter { DbType = DbType.String, ParameterName = "@username" };
            _paramIp = new SQLiteParameter { DbType = DbType.String, ParameterName = "@ip" };
            _paramDate = new SQLiteParameter { DbType = DbType.DateTime, ParameterName = "@server_date_time" };
            _paramEventKind = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@event_kind" };
            _paramAdditional = new SQLiteParameter { DbType = DbType.Binary, ParameterName = "additional_info" };
            _command.Parameters.Add(_paramUserName);
            _command.Parameters.Add(_paramIp);
            _command.Parameters.Add(_paramDate);
            _command.Parameters.Add(_paramEventKind);
            _command.Parameters.Add(_paramAdditional);
        }

        public async Task ExecuteAsync(AdminEventKind type, string userName, string ip, DateTime dateTime, byte[] additionalInfo)
        {
            // Normalize works on a whole DAdminAction, so the values are wrapped in one and read
            // back. Only UserName, Ip and AdditionalInfo are taken from the result.
            var bounded = JournalLimits.Normalize(new DAdminAction
            {
                EventKind = type,
                UserName = userName,
                Ip = ip,
                ServerDateTime = dateTime,
                AdditionalInfo = additionalInfo
            });
            userName = bounded.UserName;
            ip = bounded.Ip;
            additionalInfo = bounded.AdditionalInfo;

            _paramAdditional.Value = additionalInfo;
            // The event kind is bound as the enum value under an Int32 DbType, which matches the
            // INTEGER event_kind column.
            _paramEventKind.Value = type;
            _paramUserName.Value = userName;
            _paramIp.Value = ip;
            _paramDate.Value = dateTime;
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
