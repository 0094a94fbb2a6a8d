/*
 * Keeps in-memory records of which user sessions hold licenses, per product. Ordinary consumption
 * puts each session in a per-product set and indexes it both ways by its (SessionId, ProductId)
 * pair, so release can find it by id. Reserved consumption files sessions under a ReservationRule
 * built from database, org unit and product. It also records, per product, which rule each session
 * id used, so release can reach the right set. The ordinary and reserved kinds use separate
 * dictionaries and share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.LicenseCoreShared
{
    public class LicenseHelper : ILicenseHelper
    {
        /// <summary>
        /// Reserved sessions grouped by rule key.
        /// </summary>
        private readonly Dictionary<ReservationRule, HashSet<UserSession>> _reservedLicenses = new Dictionary<ReservationRule, HashSet<UserSession>>();
        private readonly Dictionary<int, HashSet<UserSession>> _consumedLicenses = new Dictionary<int, HashSet<UserSession>>();
        /// <summary>
        /// Lookup from the (SessionId, ProductId) pair to the stored session; Tuple compares its
        /// items, so a fresh tuple with the same values finds the entry.
        /// </summary>
        private readonly Dictionary<Tuple<Guid, int>, UserSession> _currentSessions = new Dictionary<Tuple<Guid, int>, UserSession>();
        /// <summary>
        /// Reverse of the map above, used to drop a session's old pair key when an equal session is
        /// consumed again.
        /// </summary>
        private readonly Dictionary<UserSession, Tuple<Guid, int>> _currentSessionIds = new Dictionary<UserSession, Tuple<Guid, int>>();
        /// <summary>
        /// Per product, each reserved session id mapped to the rule and session it was filed under.
        /// </summary>
        private readonly Dictionary<int, Dictionary<Guid, SubRuleUserSession>> _reservedRules = new Dictionary<int, Dictionary<Guid, SubRuleUserSession>>();

        public void ConsumeLicense(UserSession client)
        {
            if (!_consumedLicenses.TryGetValue(client.ProductId, out var sessions))
            {
                sessions = new HashSet<UserSession> { client };
                _consumedLicenses[client.ProductId] = sessions;
            }
            else
            {
                sessions.Replace(client);

                // Any earlier pair key for an equal session is removed first, so the lookup keeps
                // no stale entry beside the new one.
                if (_currentSessionIds.TryGetValue(client, out var id))
                {
                    _currentSessions.Remove(id);
                    _currentSessionIds.Remove(client);
                }
            }

            _currentSessions[new Tuple<Guid, int>(client.SessionId, client.ProductId)] = client;
            _currentSessionIds[client] = new Tuple<Guid, int>(client.SessionId, client.ProductId);
        }

        public void ReleaseLicense(Guid sessionId, int product)
        {
            // Unknown product or session ids leave everything unchanged.
            if (_consumedLicenses.TryGetValue(product, out var sessions))
            {
                var key = new Tuple<Guid, int>(sessionId, product);
                if (_currentSessions.TryGetValue(key, out var session))
                {
                    _currentSessions.Remove(key);
                    _currentSessionIds.Remove(session);
                    sessions.Remove(session);
                }
            }
        }

        public List<UserSession> GetActiveSessions(int productId)
        {
            if (_consumedLicenses.TryGetValue(productId, out var sessions))
                return sessions.ToList();
            return new List<UserSession>();
        }

        public void ReleaseReservedLicense(Guid sessionId, int productId)
        {
            if (_reservedRules.TryGetValue(productId, out var sessions) && sessions.TryGetValue(sessionId, out var subRuleRecord))
            {
                // The rule's set stays in the dictionary even when this empties it.
                _reservedLicenses[subRuleRecord.Rule].Remove(subRuleRecord.Session);
                sessions.Remove(sessionId);
            }
        }

        public IReadOnlyCollection<UserSession> GetReservedSessions(int productId, Guid databaseId, int orgUnit)
        {
            // The key is built with the same arguments as in ConsumeReservedLicense, including the
            // 0, so that lookup matches the stored rule.
            var key = new ReservationRule(databaseId, 0, orgUnit, productId);
            // Returns the stored set itself, typed read-only, or a new empty set when none exists.
            return _reservedLicenses.TryGetValue(key, out var sessions) ? sessions : new HashSet<UserSession>();
        }

        public List<UserSession> GetReservedSessions(int productId)
        {
            // Scans every rule key and flattens the sets of those belonging to this product.
            return _reservedLicenses.Keys.Where(key => key.ProductId == productId)
                .SelectMany(key => _reservedLicenses[key])
                .ToList();
        }

        public void ConsumeReservedLicense(UserSession client, Guid databaseId, int orgUnit)
        {
            var subRule = new ReservationRule(databaseId, 0, orgUnit, client.ProductId);
            if (!_reservedLicenses.TryGetValue(subRule, out var sessions))
            {
                sessions = new HashSet<UserSession> { client };
                _reservedLicenses.Add(subRule, sessions);
            }
            else
            {
                sessions.Replace(client);
            }

            if (!_reservedRules.TryGetValue(client.ProductId, out var subRules))
            {
                subRules = new Dictionary<Guid, SubRuleUserSession> { { client.SessionId, new SubRuleUserSession(subRule, client) } };
                _reservedRules.Add(client.ProductId, subRules);
            }
            else
            {
                // Dictionary.Add throws if this SessionId is already recorded for the product.
                subRules.Add(client.SessionId, new SubRuleUserSession(subRule, client));
            }
        }

        /// <summary>
        /// Remembers which rule a reserved session used, so ReleaseReservedLicense can reach the
        /// right set from a session id alone.
        /// </summary>
        private class SubRuleUserSession
        {
            public ReservationRule Rule { get; set; }
            public UserSession Session { get; set; }

            public SubRuleUserSession(ReservationRule rule, UserSession session)
            {
                Rule = rule;
                Session = session;
            }
        }
    }
}
