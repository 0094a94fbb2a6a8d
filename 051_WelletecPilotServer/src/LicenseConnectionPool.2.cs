/*
 * Tracks license consumption for user sessions on top of an ILicenseHolder. ConsumeAsync and
 * ReleaseAsync change the holder's counts, and after each change the admin notification service
 * receives fresh consumed counts per license type and license id. Rules from the reservation rule
 * resolver decide which reservation a session consumes and, in GetProductLicenseTypeAsync, which
 * product code a session gets. Sessions are never evicted here directly. Registered
 * ISessionReleaseCommandListener instances are asked to release them, either on request or when
 * ConsumeAsync finds duplicate or surplus sessions for the same client identity.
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
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.License;
using Welletec.Pilot.Transport;
using log4net;

namespace Welletec.Pilot.Server
{
    internal class LicenseConnectionPool : ILicenseConnectionPool
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LicenseConnectionPool));

        private readonly IReservationRuleResolver _ruleResolver;
        private readonly IAdminNotificationService _adminCallbackPool;
        /// <summary>
        /// ConcurrentBag lets listeners be added while notifications enumerate it. Enumeration sees
        /// a snapshot in no set order, and a listener added twice is called twice.
        /// </summary>
        private readonly ConcurrentBag<ISessionReleaseCommandListener> _sessionReleaseCommandListeners = new ConcurrentBag<ISessionReleaseCommandListener>();
        /// <summary>
        /// Order matters: GetProductLicenseTypeAsync returns the first code in this array that is
        /// available, so earlier entries win.
        /// </summary>
        private readonly int[] _prioretizedLicenseCodes = { 90, 103, 100,101,102 };
        /// <summary>
        /// Used only when the holder has code 103 or 90. If the session list returned by the holder
        /// still holds more than this many entries after duplicates are removed,
        /// ReleaseDuplicatedAsync releases the new session.
        /// </summary>
        internal const int MAX_SESSIONS_PER_USER = 21;

        public LicenseConnectionPool(ILicenseHolder licenseHolder, IReservationRuleResolver ruleResolver, IAdminNotificationService adminCallbackPool)
        {
            LicenseHolder = licenseHolder;
            _ruleResolver = ruleResolver;
            _adminCallbackPool = adminCallbackPool;
        }

        public ILicenseHolder LicenseHolder { get; }

        /// <summary>
        /// Flattens the sessions of every consumed license, across all loaded licenses and their
        /// codes, into one list. Each entry is tagged with its license id and reservation id, and
        /// licenses whose LicenseData is null are skipped.
        /// </summary>
        public async Task<IEnumerable<DActiveSession>> GetActiveSessionsAsync()
        {
            var activeSessions = new List<DActiveSession>();
            foreach (var licenseDataEx in await LicenseHolder.GetLicenseDataExAsync())
            {
                if (licenseDataEx.LicenseData is null) continue;

                var licenseCodes = await LicenseHolder.GetLicenseCodesAsync(licenseDataEx.LicenseData.Id);
                foreach (var licenseCode in licenseCodes)
                {
                    var consumedLicenses = await LicenseHolder.GetConsumedLicensesAsync(licenseCode, licenseDataEx.LicenseData.Id);
                    { 
                        foreach (var license in consumedLicenses)
                        {
                            activeSessions.AddRange(license.Sessions.Select(s => new DActiveSession
                            {
                                SessionId = s.SessionId,
                                DatabaseId = s.DatabaseId,
                                LicenseType = s.LicenseType,
                                UserName = s.PersonDisplayName,
                                HostName = s.HostName,
                                Ip = s.Ip,
                                Position = s.Position,
                                ClientIdentityId = s.ClientIdentityId,
                                LicenseId = licenseDataEx.LicenseData.Id,
                                ReservationId = license.ReservationId
                            }));
                        }
                    }
                }
            }

            return activeSessions;
        }

        public void AddSessionReleaseCommandListener(ISessionReleaseCommandListener listener)
        {
            _sessionReleaseCommandListeners.Add(listener);
        }

        /// <summary>
        /// Each listener is awaited in turn. A failure is logged and the remaining listeners still
        /// run.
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
                    Logger.Error($"Error notifying session release listener: {ex.Message}", ex);
                }
            }
        }

        /// <summary>
        /// The admin list-change notice fires only after the holder has stored the license, so no
        /// notice is sent if AddLicenseAsync throws.
        /// </summary>
        public async Task AddLicenseAsync(Stream stream, string name)
        {
            await LicenseHolder.AddLicenseAsync(stream, name);

            _adminCallbackPool.NotifyLicenseListChanged();
        }

        public async Task<int> GetProductLicenseTypeAsync(string userName, IDatabase dataBase, int position)
        {
            // Only rules whose ProductId is in the prioritized array count. Example: rules with
            // products 101 and 90 give licenseTypes [101, 90], and the loop returns 90 because it
            // comes first in the array. With no matching rule, every code the holder has is
            // searched instead. The userName argument is not used.
            var rules = _ruleResolver.GetRules(dataBase, position).Where(x => _prioretizedLicenseCodes.Contains(x.ProductId)).ToList();
            var licenseTypes = rules.Any() ? rules.Select(x => x.ProductId).ToList() : await LicenseHolder.GetLicenseCodesAsync();

            foreach (var x in _prioretizedLicenseCodes)
            {
                if (licenseTypes.Contains(x))
                {
                    return x;
                }
            }

            // Reached when neither the matching rules nor the holder offer any prioritized code.
            throw new LicenseException("License does not support consuming without specifying the product");
        }

        public async Task<bool> ReleaseAsync(UserSession session, int licenseType)
        {
            Logger.Info($"Released session {session.SessionId} of {session.ClientIdentityId}, user {session.UserName}");
            var isReleased = await LicenseHolder.ReleaseAsync(session.SessionId, licenseType);
            // Counts are pushed for every loaded license, not just the one the session used, and
            // only when the holder reports the session as released.
            if (isReleased)
            {
                var licenses = await LicenseHolder.GetLicenseDataExAsync();
                foreach (var licenseData in licenses)
                {
                    if (licenseData.LicenseData is null) continue;

                    var consumedCount = await LicenseHolder.GetConsumedCountAsync(licenseType, licenseData.LicenseData.Id);
                    _adminCallbackPool.NotifySessions(licenseType, consumedCount, consumedCount, licenseData.LicenseData.Id);
                }
            }

            return isReleased;
        }

        public async Task<LicenseDataEx?> ConsumeAsync(UserSession session, IDatabase database, int position)
        {
            // At most one rule applies, and an empty list is passed when the resolver finds none.
            var rule =_ruleResolver.GetRule(database, session.LicenseType, position);
            var rules = new List<ReservationRule>();
            if (rule is not null)
            {
               rules.Add(rule);
            }
            var (currentSessions, consumedLicense) = await LicenseHolder.ConsumeAsync(session, rules);
            if (consumedLicense is not null)
            {
                Logger.Info($"New session {session.SessionId} of {session.ClientIdentityId}, user {session.UserName} has been created.");
            }
            
            // Duplicate and limit checks run only for license types below 500, and they run even
            // when consumedLicense is null. Listener exceptions raised there propagate out of
            // ConsumeAsync before the admin counts are sent.
            if (session.LicenseType < 500) 
              await ReleaseDuplicatedAsync(session, currentSessions);

            var consumedCount = await LicenseHolder.GetConsumedCountAsync(session.LicenseType,session.LicenseId);
            
            _adminCallbackPool.NotifySessions(session.LicenseType, consumedCount, consumedCount, session.LicenseId);

            return consumedLicense;
        }

        /// <summary>
        /// Receives the sessions the holder returned from consuming. First, sessions with the same
        /// client identity and license type, other than session itself by object.Equals, are
        /// released through the listeners and dropped from the list. Unlike
        /// NotifySessionReleaseAsync, listener exceptions are not caught here.
        /// </summary>
        private async Task ReleaseDuplicatedAsync(UserSession session, List<UserSession> currentSessions)
        {
            var duplicatedSessions = currentSessions.Where(x => !Equals(x, session) && x.ClientIdentityId == session.ClientIdentityId && x.LicenseType == session.LicenseType).ToList();
            foreach (var duplicatedIdentitySession in duplicatedSessions)
            {
                Logger.Info($"Releasing duplicated session {duplicatedIdentitySession.SessionId} of {duplicatedIdentitySession.ClientIdentityId}, user {duplicatedIdentitySession.UserName}");

                foreach (var listener in _sessionReleaseCommandListeners)
                {
                    await listener.ReleaseSessionAsync(duplicatedIdentitySession.SessionId);
                }
                currentSessions.Remove(duplicatedIdentitySession);
            }

            // If the holder has code 103 or 90, up to MAX_SESSIONS_PER_USER remaining sessions are
            // allowed: with 22 left, the new session itself is released and the older ones stay.
            // Otherwise only one session is allowed, and every other session with a different
            // SessionId is released so the new one survives.
            var types = await LicenseHolder.GetLicenseCodesAsync();

            if (types.Contains(103) || types.Contains(90))
            {
                if (currentSessions.Count > MAX_SESSIONS_PER_USER)
                {
                    Logger.Info($"Max user sessions count is reached. Releasing the new session of {session.ClientIdentityId}, user {session.UserName}.");
                    foreach (var listener in _sessionReleaseCommandListeners)
                    {
                        await listener.ReleaseSessionAsync(session.SessionId);
                    }
                }
                return;
            }
            if (currentSessions.Count > 1)
            {
                foreach (var duplicatedIdentitySession in currentSessions.Where(s => s.SessionId != session.SessionId))
                {
                    Logger.Info($"Only one session per user is allowed. Releasing previous session of {duplicatedIdentitySession.ClientIdentityId}, user {duplicatedIdentitySession.UserName}.");
                    foreach (var listener in _sessionReleaseCommandListeners)
                    {
                        await listener.ReleaseSessionAsync(duplicatedIdentitySession.SessionId);
                    }
                }
            }
        }

        /// <summary>
        /// Sends counts for every pair of loaded license and license code. The code list comes from
        /// the holder as a whole rather than per license, and it is fetched again for each license.
        /// </summary>
        public async Task NotifyAllLicensesAsync()
        {
            var licenses = await LicenseHolder.GetLicenseDataExAsync();
            foreach (var license in licenses)
            {
                if (license.LicenseData == null) continue;
                var types = await LicenseHolder.GetLicenseCodesAsync();
                foreach (var licenseType in types)
                {
                    var consumedCount = await LicenseHolder.GetConsumedCountAsync(licenseType, license.LicenseData.Id);
                    _adminCallbackPool.NotifySessions(licenseType, consumedCount, consumedCount, license.LicenseData.Id);
                }
            }
        }

        /// <summary>
        /// Does the same as NotifyAllLicensesAsync, limited to the codes and counts of one license
        /// id.
        /// </summary>
        public async Task NotifyLicenseConnectionsAsync(Guid licenseId)
        {
            {
                var types = await LicenseHolder.GetLicenseCodesAsync(licenseId);
                foreach (var licenseType in types)
                {
                    var consumedCount = await LicenseHolder.GetConsumedCountAsync(licenseType, licenseId);
                    _adminCallbackPool.NotifySessions(licenseType, consumedCount, consumedCount, licenseId);
                }
            }
        }

        public async Task<byte[]> GetLicenseDataAsync()
        {
            var licenseData = await LicenseHolder.GetLicenseDataAsync();
            // Returns only the first entry, and Enumerable.First throws InvalidOperationException
            // when the holder returns none.
            return licenseData.First();
        }
    }
}
