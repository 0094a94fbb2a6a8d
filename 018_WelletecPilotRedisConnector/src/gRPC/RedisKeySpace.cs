/*
 * Builds the Redis key names the connector uses for client and admin sessions, refresh tokens,
 * main and plugin license groups, and leases, all scoped to one cluster id. Each key embeds a hash
 * tag in braces, and Redis Cluster hashes only that tag to choose a slot. Keys that are read or
 * written together by one script therefore share a tag. Client session keys are spread over 64
 * bucket tags derived from the session id. Admin, refresh and lease keys each use one fixed tag,
 * and main and plugin license keys use a tag per group or per session.
 */
using System;
using System.Globalization;
using Welletec.Pilot.Server.Core.gRPC;
using Welletec.Pilot.Server.Core.gRPC.Licenses;
using StackExchange.Redis;

namespace Welletec.Pilot.RedisConnector.gRPC
{
    public sealed class RedisKeySpace
    {
        /// <summary>
        /// This is the stored state value of a live session. IsReadableState and the expiration
        /// claim scripts compare against it.
        /// </summary>
        public const string ACTIVE_SESSION_STATE = "1";
        /// <summary>
        /// A state value starting with this prefix means the session is being cleaned up, and such
        /// a session still counts as readable.
        /// </summary>
        public const string REAPING_SESSION_STATE_PREFIX = "reaping:";
        /// <summary>
        /// This is the number of client session hash tags. Changing it moves existing session ids
        /// to different buckets and so to different key names.
        /// </summary>
        public const int SESSION_BUCKET_COUNT = 64;

        private readonly string _clusterHashTagPrefix;

        public RedisKeySpace(string clusterId)
        {
            if (string.IsNullOrWhiteSpace(clusterId))
            {
                throw new ArgumentException("ClusterId is required.", nameof(clusterId));
            }

            // The escaped id goes inside every hash tag. EscapeDataString encodes '{', '}' and
            // ':', so an id cannot close the tag early or add separators. Because of the trim, " a
            // " and "a" produce the same keys.
            _clusterHashTagPrefix = "p:" + EscapeHashTagPart(clusterId.Trim());
        }

        // Client sessions are sharded by session id.
        public string SessionState(Guid sessionId) =>
            $"pilot:auth:sessions:{ClientSessionHashTag(GetSessionBucket(sessionId))}:state:{sessionId.ToNString()}";
        /// <summary>
        /// The items key carries the same bucket tag as the state key, so both sit in the same slot
        /// as that bucket's alive and reaping sets.
        /// </summary>
        public string SessionItems(Guid sessionId) =>
            $"pilot:auth:sessions:{ClientSessionHashTag(GetSessionBucket(sessionId))}:items:{sessionId.ToNString()}";
        public string SessionsAlive(Guid sessionId) =>
            SessionsAlive(GetSessionBucket(sessionId));

        /// <summary>
        /// This is the per-bucket alive set that the expiration claim scores in milliseconds.
        /// Callers walking every bucket pass 0 to 63, and any other value throws.
        /// </summary>
        public string SessionsAlive(int bucket) =>
            $"pilot:auth:sessions:{ClientSessionHashTag(ValidateSessionBucket(bucket))}:alive";

        public string SessionsReaping(Guid sessionId) =>
            SessionsReaping(GetSessionBucket(sessionId));

        /// <summary>
        /// This is the per-bucket reaping set that the expiration claim moves sessions into. The
        /// bucket must be 0 to 63.
        /// </summary>
        public string SessionsReaping(int bucket) =>
            $"pilot:auth:sessions:{ClientSessionHashTag(ValidateSessionBucket(bucket))}:reaping";

        // Server-admin session keys share a single hash tag.
        public string AdminSessionState(Guid sessionId) =>
            $"pilot:admin:session:{AdminSessionHashTag()}:state:{sessionId.ToNString()}";
        /// <summary>
        /// Every admin session key uses the single "as" tag, so all admin sessions share one slot.
        /// </summary>
        public string AdminSessionItems(Guid sessionId) =>
            $"pilot:admin:session:{AdminSessionHashTag()}:items:{sessionId.ToNString()}";
        public string AdminSessionsAlive() => $"pilot:admin:session:{AdminSessionHashTag()}:alive";
        public string AdminSessionsReaping() => $"pilot:admin:session:{AdminSessionHashTag()}:reaping";

        // Refresh tokens are globally keyed by token hash and family.
        public string RefreshToken(string tokenHash) =>
            $"pilot:auth:refresh:{HashTag("rt")}:token:{tokenHash}";
        /// <summary>
        /// Every refresh key uses the "rt" tag and so one slot. This lets a single script touch a
        /// token, its family, its session index and its lock together.
        /// </summary>
        public string RefreshFamilyCurrent(string familyId) =>
            $"pilot:auth:refresh:{HashTag("rt")}:family:{familyId}:current";
        public string RefreshFamilySession(string familyId) =>
            $"pilot:auth:refresh:{HashTag("rt")}:family:{familyId}:session";
        /// <summary>
        /// The session kind becomes "client" or "server-admin" in the key, and any other enum value
        /// throws.
        /// </summary>
        public string RefreshSessionIndex(GrpcSessionKind sessionKind, Guid sessionId) =>
            $"pilot:auth:refresh:{HashTag("rt")}:session:{SessionKindToString(sessionKind)}:{sessionId.ToNString()}";
        public string RefreshFamilyLock(string familyId) =>
            $"pilot:auth:refresh:{HashTag("rt")}:lock:{familyId}";

        public string Sessions(MainLicenseGroupKey groupKey) =>
            $"{MainLicensePrefix(groupKey)}:sessions";
        public string Idents(MainLicenseGroupKey groupKey) => $"{MainLicensePrefix(groupKey)}:idents";
        public string MainLease(MainLicenseGroupKey groupKey) =>
            $"{MainLicensePrefix(groupKey)}:lease";
        public string MainLicenseLock(MainLicenseGroupKey groupKey) =>
            $"{MainLicensePrefix(groupKey)}:lock";
        /// <summary>
        /// The binding sits under the license prefix but uses the session's bucket tag, so it
        /// shares a slot with that session's state and items.
        /// </summary>
        public string MainLicenseBinding(Guid sessionId) =>
            $"pilot:lic:main:{ClientSessionHashTag(GetSessionBucket(sessionId))}:binding:{sessionId.ToNString()}";

        /// <summary>
        /// The tag is built per session id, so one session's plugin items and lock share a slot
        /// while different sessions spread across slots.
        /// </summary>
        public string PluginHash(Guid sessionId) =>
            $"pilot:lic:plugin:{PluginHashTag(sessionId)}:items";
        public string PluginLock(Guid sessionId) => $"pilot:lic:plugin:{PluginHashTag(sessionId)}:lock";

        // All lease and license set keys share the same Redis Cluster slot.
        public string Lease(Guid leaseId) => $"pilot:licenses:{HashTag("lic")}:leases:{leaseId.ToNString()}";
        public string LeaseOwner(Guid leaseId) => $"pilot:licenses:{HashTag("lic")}:lease-owners:{leaseId.ToNString()}";
        public string LicenseTypeSet(Guid licenseId, int licenseType) =>
            $"pilot:licenses:{HashTag("lic")}:license:{licenseId.ToNString()}:type:{licenseType}";
        public string LicenseAllSet(Guid licenseId) =>
            $"pilot:licenses:{HashTag("lic")}:license:{licenseId.ToNString()}:all";
        public string ReservationSet(Guid reservationId) =>
            $"pilot:licenses:{HashTag("lic")}:reservation:{reservationId.ToNString()}";
        public string ReservedTypeSet(Guid licenseId, int licenseType) =>
            $"pilot:licenses:{HashTag("lic")}:license:{licenseId.ToNString()}:type:{licenseType}:reserved";

        /// <summary>
        /// The normalized database name, login and type appear twice: escaped inside the tag and
        /// raw after it. A group's sessions, idents, lease and lock share one tag, for example
        /// "lb:&lt;db&gt;:&lt;login&gt;:2" for type 2.
        /// </summary>
        private string MainLicensePrefix(MainLicenseGroupKey groupKey)
        {
            var databaseName = MainLicenseGroupPolicy.NormalizeKeyPart(groupKey.DatabaseName);
            var login = MainLicenseGroupPolicy.NormalizeKeyPart(groupKey.Login);
            var licenseType = groupKey.LicenseType.ToString(CultureInfo.InvariantCulture);
            var hashTag = HashTag($"lb:{EscapeHashTagPart(databaseName)}:{EscapeHashTagPart(login)}:{licenseType}");
            return $"pilot:lic:main:{hashTag}:{databaseName}:{login}:{licenseType}";
        }

        /// <summary>
        /// A missing value is unreadable. "1" and any value starting with "reaping:" are readable,
        /// so a session under cleanup can still be read, and every other stored value is
        /// unreadable.
        /// </summary>
        public bool IsReadableState(RedisValue state)
        {
            if (!state.HasValue)
            {
                return false;
            }

            var value = state.ToString();
            return value == ACTIVE_SESSION_STATE ||
                value.StartsWith(REAPING_SESSION_STATE_PREFIX, StringComparison.Ordinal);
        }

        /// <summary>
        /// The first byte of ToByteArray is the low byte of the Guid's first group, because .NET
        /// stores that group little-endian. For 12345678-… that byte is 0x78 = 120, and 120 % 64 =
        /// 56.
        /// </summary>
        public static int GetSessionBucket(Guid sessionId) => sessionId.ToByteArray()[0] % SESSION_BUCKET_COUNT;

        /// <summary>
        /// D2 pads single digits, so bucket 5 gives "cs:05" and bucket 63 gives "cs:63".
        /// </summary>
        private string ClientSessionHashTag(int bucket) =>
            HashTag("cs:" + bucket.ToString("D2", CultureInfo.InvariantCulture));

        private string AdminSessionHashTag() => HashTag("as");

        /// <summary>
        /// Only the int overloads reach this check, since buckets computed from a Guid are always 0
        /// to 63.
        /// </summary>
        private static int ValidateSessionBucket(int bucket)
        {
            if (bucket < 0 || bucket >= SESSION_BUCKET_COUNT)
            {
                throw new ArgumentOutOfRangeException(nameof(bucket));
            }

            return bucket;
        }

        private string PluginHashTag(Guid sessionId) => HashTag("lp:" + sessionId.ToNString());

        /// <summary>
        /// For example, cluster id "east 1" with value "rt" gives "{p:east%201:rt}".
        /// </summary>
        private string HashTag(string value) => "{" + _clusterHashTagPrefix + ":" + value + "}";

        private static string EscapeHashTagPart(string value) => Uri.EscapeDataString(value);

        private static string SessionKindToString(GrpcSessionKind sessionKind) =>
            sessionKind switch
            {
                GrpcSessionKind.Client => "client",
                GrpcSessionKind.ServerAdmin => "server-admin",
                _ => throw new ArgumentOutOfRangeException(nameof(sessionKind), sessionKind, null)
            };
    }

}
