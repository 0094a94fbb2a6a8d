/*
 * Inserts one admin-event row per call using a single INSERT command and five parameter objects
 * created once in the constructor. Each call only overwrites their values and executes, so calls
 * must not overlap; AdminJournal prevents that with its lock.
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
            _command = new SQLiteCommand(connection)
            {
                CommandText = @"INSERT INTO [admin_events] ([username], [ip], [server_date_time_utc], [event_kind], [additional_info]) VALUES(
                              @username, @ip, @server_date_time, @event_kind, @additional_info)"
            };

            _paramUserName = new SQLiteParameter {DbType = DbType.String, ParameterName = "@username"};
            _paramIp = new SQLiteParameter {DbType = DbType.String, ParameterName = "@ip"};
            _paramDate = new SQLiteParameter {DbType = DbType.DateTime, ParameterName = "@server_date_time"};
            _paramEventKind = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@event_kind" };
            _paramAdditional = new SQLiteParameter { DbType = DbType.Binary, ParameterName = "additional_info" };

            _command.Parameters.Add(_paramUserName);
            _command.Parameters.Add(_paramIp);
            _command.Parameters.Add(_paramDate);
            _command.Parameters.Add(_paramEventKind);
            _command.Parameters.Add(_paramAdditional);
        }

        /// <summary>
        /// The values first pass through JournalLimits.Normalize, and only the user name, IP and
        /// additional data it returns are stored. The event kind and date are written as given, and
        /// the row id is left to SQLite.
        /// </summary>
        public async Task ExecuteAsync(AdminEventKind type, string userName, string ip, DateTime dateTime, byte[] additionalInfo)
        {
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

            _paramAdditional.Value = additionalInfo;
            // The enum goes into the INTEGER event_kind column, which JournalEventsSelector reads
            // back with Convert.ToInt32.
            _paramEventKind.Value = type;
            _paramUserName.Value = userName;
            _paramIp.Value = ip;
            _paramDate.Value = dateTime;

            await _command.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Disposes only the command; the connection belongs to the journal reader.
        /// </summary>
        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
