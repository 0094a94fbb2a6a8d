/*
 * Serialises all admin-journal writes over the single SQLite connection opened by the base reader.
 * InitializeAsync opens the connection and creates the one shared AdminJournalWriter. Each Log
 * method then takes the async lock, serialises any extra details through JournalLimits and hands
 * one row to the writer. Reads come from the base class and do not take this lock.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.gRPC;
using System.Data.SQLite;
using Welletec.Pilot.Server.Core.Security;

namespace Welletec.Pilot.Server.AdminJournal
{
    class AdminJournal : AdminJournalReader, IAdminJournal, IStartupInitializable
    {
        private AdminJournalWriter _writer;
        /// <summary>
        /// Needed because the writer reuses one command whose parameter values are set on every
        /// call, so two overlapping writes could mix their values.
        /// </summary>
        private readonly AsyncLock _writeLock = new AsyncLock();

        public AdminJournal(string fileName) : base(fileName) { }

        /// <summary>
        /// Must complete before any Log call or Dispose, since _writer stays null until then.
        /// </summary>
        public async Task InitializeAsync()
        {
            using (await _writeLock.LockAsync())
            {
                await InitializeBaseAsync();
                _writer = new AdminJournalWriter(_connection);
            }
        }

        /// <summary>
        /// The caller picks the kind and no details are attached. The methods below fix the kind
        /// themselves and attach serialised details.
        /// </summary>
        public async Task LogEventAsync(AdminEventKind kind, string userName, string ip, DateTime dateTime)
        {
            using (await _writeLock.LockAsync())
            {
                await _writer.ExecuteAsync(kind, userName, ip, dateTime, null);
            }
        }

        public async Task LogFailedLoginAsync(string userName, string ip, DateTime dateTime, string exceptionMessage)
        {
            using (await _writeLock.LockAsync())
            {
                var additional = new DFailedAdminActionAdditional { ExceptionMessage = exceptionMessage };
                await _writer.ExecuteAsync(AdminEventKind.FailedLogin, userName, ip, dateTime, SerializeAdditionalData(additional));
            }
        }

        public async Task LogAdminAddedAsync(string creatorUserName, string creatorIp, DateTime dateTime, DAdminChangedAdditional additional)
        {

            using (await _writeLock.LockAsync())
            {
                await _writer.ExecuteAsync(AdminEventKind.AdminAdded, creatorUserName, creatorIp, dateTime, SerializeAdditionalData(additional));
            }
        }

        public async Task LogAdminDeletedAsync(string creatorUserName, string creatorIp, DateTime dateTime, DAdminChangedAdditional additional)
        {
            using (await _writeLock.LockAsync())
            {
                await _writer.ExecuteAsync(AdminEventKind.AdminCardDeleted, creatorUserName, creatorIp, dateTime, SerializeAdditionalData(additional));
            }
        }

        public async Task LogAdminChangedAsync(string creatorUserName, string creatorIp, DateTime dateTime, DAdminChangedAdditional additional)
        {
            using (await _writeLock.LockAsync())
            {
                await _writer.ExecuteAsync(AdminEventKind.AdminChanged, creatorUserName, creatorIp, dateTime, SerializeAdditionalData(additional));
            }
        }

        private static byte[] SerializeAdditionalData<T>(T additionalInfo)
        {
            return JournalLimits.SerializeAdminDetails(additionalInfo);
        }

        /// <summary>
        /// Disposes the writer's command before the base class disposes the read commands and the
        /// connection.
        /// </summary>
        public override void Dispose()
        {
            lock (_writeLock)
            {
                _writer.Dispose();
            }
            base.Dispose();
        }
    }
}
