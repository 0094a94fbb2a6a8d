/*
 * Tracks which user sessions hold a license, grouped by a caller-chosen key of type T and, within
 * each key, by user identity (license type, database id and user name). ConsumeLicense either
 * joins a session to an existing license for that identity or creates a new license after running
 * an optional rule. ReleaseLicense removes a session and frees the license once no session uses
 * it. Two parallel maps must stay in step: licenses by key and identity, and session ids by key,
 * which ReleaseLicense uses to find a session's identity.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.LicenseCoreShared
{
    public class ConsumedLicensesCollection<T>
    {
        /// <summary>
        /// Counts distinct licenses across all keys, not sessions: two sessions of one user under
        /// one key count as 1.
        /// </summary>
        public int Count { get => _consumedLicenses.Count; }

        public List<UserSession> ConsumeLicense(UserSession client, T key, Action consumeRule = null)
        {
            // The identity ignores the session, so every session of the same user and license type
            // under a key shares one license.
            var identity = new UserProductIdentity(client.LicenseType, client.DatabaseId, client.UserName, null, Guid.Empty);

            if (_consumedLicensesByKey.TryGetValue(key, out var licenses))
            {
                if (licenses.TryGetValue(identity, out var license))
                {
                    // A session already present is returned without touching the session index, so
                    // repeat calls do not make AddIdentityBySession throw on a duplicate id.
                    if (license.Sessions.Contains(client))
                        return license.Sessions;

                    license.Sessions.Add(client);
                    AddIdentityBySession(client, identity, key);

                    return license.Sessions;
                }
                else
                {
                    var consumedLicenses = TryAddLicense(client, consumeRule, licenses, identity);
                    AddIdentityBySession(client, identity, key);

                    return consumedLicenses;
                }
            }
            else
            {
                // The new inner map is stored only after TryAddLicense succeeds, so if consumeRule
                // throws, the key is never registered.
                var onlineClients = new Dictionary<UserProductIdentity, ConsumedLicense>();
                var consumedLicenses = TryAddLicense(client, consumeRule, onlineClients, identity);

                _consumedLicensesByKey[key] = onlineClients;
                AddIdentityBySession(client, identity, key);

                return consumedLicenses;
            }
        }

        /// <summary>
        /// Returns true only when the last session of a license is released and the license is
        /// freed. Releasing one of two sessions returns false and leaves Count unchanged.
        /// </summary>
        public bool ReleaseLicense(Guid sessionId, T key)
        {
            if (_consumedLicensesByKey.TryGetValue(key, out var clients))
            {
                var clientIdentities = _identityBySessionId[key];
                // The session's index entry is removed before its session is looked up, so it is
                // dropped even if the session is not found.
                if (!clientIdentities.TryGetValue(sessionId, out var identity)) return false;
                clientIdentities.Remove(sessionId);
                var license = clients[identity];
                var session = license.Sessions.FirstOrDefault(x => x.SessionId == sessionId);
                if (session == null) return false;
                license.Sessions.Remove(session);

                if (!license.Sessions.Any())
                {
                    // The key's inner map stays in place, possibly empty, after its last license
                    // is removed.
                    clients.Remove(identity);
                    _consumedLicenses.Remove(license);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the live inner map, so changes to it change this collection. An unknown key gets
        /// a fresh empty map that is not stored.
        /// </summary>
        public Dictionary<UserProductIdentity, ConsumedLicense> GetConsumedLicenses(T key)
        {
            if (_consumedLicensesByKey.TryGetValue(key, out var licenses)) return licenses;
            return new Dictionary<UserProductIdentity, ConsumedLicense>();
        }

        /// <summary>
        /// Gathers the identity's sessions from every key into a new list.
        /// </summary>
        public List<UserSession> CurrentSessions(UserProductIdentity identity)
        {
            var sessions = new List<UserSession>();
            foreach (var license in _consumedLicensesByKey.Values)
            {
                if (license.TryGetValue(identity, out var consumedLicense))
                {
                    sessions.AddRange(consumedLicense.Sessions);
                }
            }
            return sessions;
        }

        public List<UserSession> CurrentSessions(UserProductIdentity identity, T key)
        {
            if(_consumedLicensesByKey.TryGetValue(key, out var licenses))
            {
                if(licenses.TryGetValue(identity, out var consumedLicense))
                {
                    // This is the license's own list, not a copy.
                    return consumedLicense.Sessions;
                }
            }
            return new List<UserSession>();
        }

        private void AddIdentityBySession(UserSession client, UserProductIdentity identity, T key)
        {
            if (!_identityBySessionId.TryGetValue(key, out var sessionAndIdenties))
            {
                sessionAndIdenties = new Dictionary<Guid, UserProductIdentity>
                {
                    { client.SessionId, identity }
                };
                _identityBySessionId.Add(key, sessionAndIdenties);
            }
            else
            {
                // Dictionary.Add throws if this session id is already recorded under the key.
                sessionAndIdenties.Add(client.SessionId, identity);
            }
        }

        List<UserSession> TryAddLicense(UserSession client, Action consumeRule, Dictionary<UserProductIdentity, ConsumedLicense> licenses, UserProductIdentity identity)
        {
            // The rule runs before anything is added, so an exception from it leaves the
            // collection unchanged.
            consumeRule?.Invoke();

            var consumedLicense = new ConsumedLicense(client);
            licenses.Add(identity, consumedLicense);
            _consumedLicenses.Add(consumedLicense);

            return consumedLicense.Sessions;
        }

        readonly Dictionary<T, Dictionary<Guid, UserProductIdentity>> _identityBySessionId = new Dictionary<T, Dictionary<Guid, UserProductIdentity>>();
        readonly HashSet<ConsumedLicense> _consumedLicenses = new HashSet<ConsumedLicense>();
        readonly Dictionary<T, Dictionary<UserProductIdentity, ConsumedLicense>> _consumedLicensesByKey = new Dictionary<T, Dictionary<UserProductIdentity, ConsumedLicense>>();
    }
}
