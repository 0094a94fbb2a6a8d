/*
 * Writes admin-journal events to a SQLite file. It extends the reader with a writer that is bound
 * to the reader's connection once InitializeAsync has opened it. Initialisation and every write
 * hold one async lock, so inserts never overlap on the writer's shared prepared command.
 * InitializeAsync must finish before any Log method is called, because the writer is null until
 * then.
 */
using System;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.Security;
using log4net;

namespace Welletec.Pilot.Server.AdminJournal
{
    class AdminJournal : AdminJournalReader, IAdminJournal
    {
        private AdminJournalWriter _writer;
        /// <summary>
        /// Guards _writer, whose command parameters are overwritten on each insert.
        /// </summary>
        private readonly Common.Utils.AsyncLock _writeLock = new Common.Utils.AsyncLock();

        public AdminJournal(string fileName) : base(fileName)
        {
        }

        public async Task InitializeAsync()
        {
            using (await _writeLock.LockAsync())
            {
                await InitializeBaseAsync();
                // The writer is created after the connection exists, because it binds its insert
                // command to _connection.
                _writer = new AdminJournalWriter(_connection);
            }
        }

        public async Task LogEventAsync(AdminEventKind kind, string userName, string ip, DateTime dateTime)
        {
            using (await _writeLock.LockAsync())
            {
                // Plain events pass no additional data.
                await _writer.ExecuteAsync(kind, userName, ip, dateTime, null);
            }
        }

        public async Task LogFailedLoginAsync(string userName, string ip, DateTime dateTime, string exceptionMessage)
        {
            using (await _writeLock.LockAsync())
            {
                var additional = new DFailedAdminActionAdditional { ExceptionMessage = exceptionMessage };
                await _writer.ExecuteAsync(AdminEventKind.LoginFailed, userName, ip, dateTime, SerializeAdditionalData(additional));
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
                await _writer.ExecuteAsync(AdminEventKind.AdminRemoved, creatorUserName, creatorIp, dateTime, SerializeAdditionalData(additional));
            }
        }

        public async Task LogAdminChangedAsync(string creatorUserName, string creatorIp, DateTime dateTime, DAdminChangedAdditional additional)
        {
            using (await _writeLock.LockAsync())
            {
                await _writer.ExecuteAsync(AdminEventKind.AdminChanged, creatorUserName, creatorIp, dateTime, SerializeAdditionalData(additional));
            }
        }

        /// <summary>
        /// Every detail object goes through JournalLimits.SerializeAdminDetails before it is stored
        /// in the additional_info blob.
        /// </summary>
        private static byte[] SerializeAdditionalData<T>(T additionalInfo)
        {
            return JournalLimits.SerializeAdminDetails(additionalInfo);
        }

        /// <summary>
        /// Disposes the writer first, then lets the base class dispose the selector pool and the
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
