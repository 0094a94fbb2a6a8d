/*
 * Tracks license consumption for client sessions using a license holder, reservation rules and an
 * admin notification service. Consuming resolves a reservation rule for the session's database and
 * position and asks the holder to consume. It then enforces per-identity session limits by telling
 * the registered release listeners which sessions to drop. Releasing and the notify methods read
 * consumed counts from the holder and push them to the admin service per license type and license
 * id. The listener bag is shared by explicit release notifications and duplicate-session handling.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Welletec.Pilot.DataClasses;
using Welletec.Pilot.JsonConverter;
using Welletec.Pilot.JsonConverter.PublicNamespace;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.License;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Server
{
    class LicenseConnectionPool : ILicenseConnectionPool
    {
        private readonly IReservationRuleResolver _ruleResolver;
        private readonly IAdminNotificationService _adminCallbackPool;
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(LicenseConnectionPool));
        /// <summary>
        /// Compared with a strict greater-than: when code 103 or 90 is present, the session list
        /// left after de-duplication may hold up to 21 entries, and at 22 the new session is
        /// released.
        /// </summary>
        internal const int MAX_SESSIONS_PER_USER = 21;

        /// <summary>
        /// ConcurrentBag lets listeners be added while another thread enumerates it, but it does
        /// not keep insertion order, so listeners are called in no fixed order.
        /// </summary>
        private readonly ConcurrentBag<ISessionReleaseCommandListener> _sessionReleaseCommandListeners = new ConcurrentBag<ISessionReleaseCommandListener>();
        /// <summary>
        /// Order matters: GetProductLicenseTypeAsync returns the first code in this array that is
        /// available, so 90 wins over 103, and 102 is chosen only when no earlier code is present.
        /// </summary>
        private readonly int[] _prioretizedLicenseCodes = new int[] { 90, 103, 100, 101, 102 };

        public LicenseConnectionPool(ILicenseHolder licenseHolder, IReservationRuleResolver ruleResolver, IAdminNotificationService adminCallbackPool)
        {
            LicenseHolder = licenseHolder;
            _ruleResolver = ruleResolver;
            _adminCallbackPool = adminCallbackPool;
        }

        public ILicenseHolder LicenseHolder { get; }

        /// <summary>
        /// Flattens licenses, their codes, the consumed licenses per code and their sessions into
        /// one list, tagging each session with its license id and the consumed license's
        /// reservation id. Licenses without data are skipped.
        /// </summary>
        public async Task<IEnumerable<DActiveSession>> GetActiveSessionsAsync()
        {
            var result = new List<DActiveSession>();

            foreach (var license in await LicenseHolder.GetLicenseDataExAsync())
            {
                if (license.LicenseData == null)
                    continue;

                var licenseTypes = await LicenseHolder.GetLicenseCodesAsync(license.LicenseData.Id);
                foreach (var licenseType in licenseTypes)
                {
                    var licenses = await LicenseHolder.GetConsumedLicensesAsync(licenseType, license.LicenseData.Id);
                    foreach (var lic in licenses)
                    {
                        result.AddRange(lic.Sessions.Select(s => new DActiveSession
                        {
                            SessionId = s.SessionId,
                            DatabaseId = s.DatabaseId,
                            LicenseType = s.LicenseType,
                            UserName = s.PersonDisplayName,
                            HostName = s.HostName,
                            Ip = s.Ip,
                            Position = s.Position,
                            ClientIdentityId = s.ClientIdentityId,
                            LicenseId = license.LicenseData.Id,
                            ReservationId = lic.ReservationId
                        }));
                    }
                }
            }
            return result;
        }

        public void AddSessionReleaseCommandListener(ISessionReleaseCommandListener listener)
        {
            _sessionReleaseCommandListeners.Add(listener);
        }

        /// <summary>
        /// Each listener is awaited in turn, and a failing listener is logged and skipped, so the
        /// remaining listeners still receive the release.
        /// </summary>
        public async Task NotifySessionReleaseAsync(Guid sessionId)
        {
            Logger.Info($"Notifying session release for session: {sessionId}");
            foreach (var listener in _sessionReleaseCommandListeners)
            {
                try
                {
                    await listener.ReleaseSessionAsync(sessionId);
                }
                catch (Exception ex)
                {
                    Logger.Error("Error notifying session release listener: " + ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// The list-changed notice is sent only after the holder accepts the license; if adding
        /// throws, no notice goes out.
        /// </summary>
        public async Task AddLicenseAsync(Stream stream, string name)
        {
            await LicenseHolder.AddLicenseAsync(stream, name);
            _adminCallbackPool.NotifyLicenseListChanged();
        }

        /// <summary>
        /// Candidates are the product ids of reservation rules for this database and position that
        /// appear in the priority array; if no rule matches, every code the holder reports is used
        /// instead. The first priority code among the candidates wins, so rules with products 101
        /// and 103 yield 103. If no priority code is a candidate, a LicenseException is thrown.
        /// </summary>
        public async Task<int> GetProductLicenseTypeAsync(string userName, IDatabase dataBase, int position)
        {
            var reservation = _ruleResolver
                .GetRules(dataBase, position)
                .Where(x => _prioretizedLicenseCodes.Contains(x.ProductId))
                .ToList();

            List<int> currentLicenseCodes;
            if (reservation.Any())
                currentLicenseCodes = reservation.Select(x => x.ProductId).ToList();
            else
            {
                currentLicenseCodes = await LicenseHolder.GetLicenseCodesAsync();
            }

            foreach (var code in _prioretizedLicenseCodes)
            {
                if (currentLicenseCodes.Contains(code))
                    return code;
            }

            throw new LicenseException("License does not support consuming without specifying the product");
        }

        /// <summary>
        /// Only a successful release triggers notifications, and then every license with data gets
        /// a fresh consumed count for this license type.
        /// </summary>
        public async Task<bool> ReleaseAsync(UserSession session, int licenseType)
        {
            Logger.Info($"Released session {session.SessionId} of {session.ClientIdentityId}, user {session.UserName}");
            var isReleased = await LicenseHolder.ReleaseAsync(session.SessionId, licenseType);
            if (isReleased)
            {
                foreach (var licenseData in await LicenseHolder.GetLicenseDataExAsync())
                {
                    if (licenseData.LicenseData == null)
                        continue;

                    var licenseCount = await LicenseHolder.GetConsumedCountAsync(licenseType, licenseData.LicenseData.Id);
                    _adminCallbackPool.NotifySessions(licenseType, licenseCount, licenseCount, licenseData.LicenseData.Id);
                }
            }

            return isReleased;
        }

        /// <summary>
        /// Returns the holder's license data; the creation is logged only when that data is not
        /// null. The session list from the holder result is trimmed in place by the duplicate check
        /// for license types below 500.
        /// </summary>
        public async Task<LicenseDataEx> ConsumeAsync(UserSession session, IDatabase database, int position)
        {
            // At most one rule applies, and a null rule means the holder consumes with an empty
            // rule list.
            var rule = _ruleResolver.GetRule(database, session.LicenseType, position);
            var rules = new List<ReservationRule>();
            if (rule != null)
                rules.Add(rule);

            var result = await LicenseHolder.ConsumeAsync(session, rules);
            if (result.Item2 != null)
                Logger.Info($"New session {session.SessionId} of {session.ClientIdentityId}, user {session.UserName} has been created.");

            if (session.LicenseType < 500)
            {
                await ReleaseDuplicatedAsync(session, result.Item1);
            }

            var licenseCount = await LicenseHolder.GetConsumedCountAsync(session.LicenseType, session.LicenseId);
            _adminCallbackPool.NotifySessions(session.LicenseType, licenseCount, licenseCount, session.LicenseId);

            return result.Item2;
        }

        /// <summary>
        /// First removes other sessions with the same identity and license type, then applies a
        /// limit that depends on the holder's codes. For example, with code 103 present and 23
        /// sessions left, 23 &gt; 21, so the new session is released. Without 90 or 103, any list
        /// of two or more keeps only the new session. A listener exception here propagates to
        /// ConsumeAsync.
        /// </summary>
        private async Task ReleaseDuplicatedAsync(UserSession session, List<UserSession> currentSessions)
        {
            var duplicatedIdentitySessions = currentSessions
                .Where(x => !Equals(x, session) &&
                            x.ClientIdentityId == session.ClientIdentityId &&
                            x.LicenseType == session.LicenseType)
                .ToList();

            foreach (var duplicatedIdentitySession in duplicatedIdentitySessions)
            {
                Logger.Info($"Releasing duplicated session {duplicatedIdentitySession.SessionId} of {duplicatedIdentitySession.ClientIdentityId}, user {duplicatedIdentitySession.UserName}");
                foreach (var listener in _sessionReleaseCommandListeners)
                {
                    await listener.ReleaseSessionAsync(duplicatedIdentitySession.SessionId);
                }

                // Removing each released duplicate keeps it out of the count checked below.
                currentSessions.Remove(duplicatedIdentitySession);
            }

            var licenseCodes = await LicenseHolder.GetLicenseCodesAsync();
            if (licenseCodes.Contains(103) || licenseCodes.Contains(90))
            {
                if (currentSessions.Count > MAX_SESSIONS_PER_USER)
                {
                    Logger.Info($"Max user sessions count is reached. Releasing the new session of {session.ClientIdentityId}, user {session.UserName}.");
                    foreach (var listener in _sessionReleaseCommandListeners)
                    {
                        await listener.ReleaseSessionAsync(session.SessionId);
                    }
                }
            }
            else
            {
                if (currentSessions.Count > 1)
                {
                    // Matches by session id rather than by Equals, and the lazy query is evaluated
                    // once by the foreach.
                    var sessionsToRemove = currentSessions
                        .Where(x => x.SessionId != session.SessionId);
                    foreach (var sessionToRemove in sessionsToRemove)
                    {
                        Logger.Info($"Only one session per user is allowed. Releasing previous session of {sessionToRemove.ClientIdentityId}, user {sessionToRemove.UserName}.");
                        foreach (var listener in _sessionReleaseCommandListeners)
                        {
                            await listener.ReleaseSessionAsync(sessionToRemove.SessionId);
                        }
                    }
                }
            }
        }

        public async Task NotifyAllLicensesAsync()
        {
            foreach (var licenseData in await LicenseHolder.GetLicenseDataExAsync())
            {
                if (licenseData.LicenseData == null)
                    continue;

                var licenseTypes = await LicenseHolder.GetLicenseCodesAsync();
                foreach (var licenseType in licenseTypes)
                {
                    int licenseCount = await LicenseHolder.GetConsumedCountAsync(licenseType, licenseData.LicenseData.Id);
                    _adminCallbackPool.NotifySessions(licenseType, licenseCount, licenseCount, licenseData.LicenseData.Id);
                }
            }
        }

        public async Task NotifyLicenseConnectionsAsync(Guid licenseId)
        {
            var licenseTypes = await LicenseHolder.GetLicenseCodesAsync(licenseId);
            foreach (var licenseType in licenseTypes)
            {
                var licenseCount = await LicenseHolder.GetConsumedCountAsync(licenseType, licenseId);
                _adminCallbackPool.NotifySessions(licenseType, licenseCount, licenseCount, licenseId);
            }
        }

        /// <summary>
        /// Only the first entry is returned, and First throws InvalidOperationException when the
        /// holder returns no data.
        /// </summary>
        public async Task<byte[]> GetLicenseDataAsync()
        {
            var data = await LicenseHolder.GetLicenseDataAsync();
            return data.First();
        }
    }
}
