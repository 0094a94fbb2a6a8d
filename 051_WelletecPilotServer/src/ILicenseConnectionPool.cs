/*
 * License handling for user sessions. A session consumes a license in a database at a position and
 * later releases it by license type. The pool notifies connections about all licenses or one
 * license id, lists active sessions, reads raw license data and adds a license from a named
 * stream.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.JsonConverter;
using Welletec.Pilot.JsonConverter.PublicNamespace;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Transport;
using Welletec.Pilot.DataClasses;
using LicensePipe = Welletec.Pilot.Common.Connection;

namespace Welletec.Pilot.Server
{
    public interface ILicenseConnectionPool
    {
        Task<bool> ReleaseAsync(UserSession session, int licenseType);
        Task<LicenseDataEx> ConsumeAsync(UserSession session, IDatabase database, int position);
         Task NotifyAllLicensesAsync();
        Task NotifyLicenseConnectionsAsync(Guid licenseId);
        Task<byte[]> GetLicenseDataAsync();
        ILicenseHolder LicenseHolder { get; }
        Task<IEnumerable<DActiveSession>> GetActiveSessionsAsync();
        /// <summary>
        /// Registers a listener for session release commands; NotifySessionReleaseAsync addresses
        /// one session by its Guid.
        /// </summary>
        void AddSessionReleaseCommandListener(ISessionReleaseCommandListener listener);
        Task NotifySessionReleaseAsync(Guid sessionId);
        Task AddLicenseAsync(Stream stream, string name);
        /// <summary>
        /// Resolves the product license type as an int for a user name, database and position.
        /// </summary>
        Task<int> GetProductLicenseTypeAsync(string userName, IDatabase dataBase, int position);
    }
}
