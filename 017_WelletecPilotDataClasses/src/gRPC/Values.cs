/*
 * Defines the protobuf-net contracts for password login, token refresh and a two-step OIDC
 * sign-in, plus server information, people, organisation unit and metadata responses, and enums
 * shared by the gRPC messages. Nullable reference annotations are off for the whole file, so none
 * of its strings declares whether it may be null. Wire compatibility depends on the ProtoMember
 * tags and the numeric enum values, not on their names.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

#nullable disable

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public class DAuthenticationTokensResult
    {
        [ProtoMember(1)]
        public string AccessToken { get; set; }

        [ProtoMember(2)]
        public string RefreshToken { get; set; }

        /// <summary>
        /// The lifetime is a relative count of seconds rather than a timestamp. For example, 3600
        /// means the access token lasts one hour from when the result is received.
        /// </summary>
        [ProtoMember(3)]
        public int AccessTokenExpiresInSeconds { get; set; }
    }

    [ProtoContract]
    public class DLoginRequest
    {
        [ProtoMember(1)]
        public string Login { get; set; }

        [ProtoMember(2)]
        public string Password { get; set; }
    }

    [ProtoContract]
    public sealed class DOidcPrepareRequest
    {
        [ProtoMember(1)]
        public string RedirectUrl { get; set; }
    }

    [ProtoContract]
    public sealed class DOidcPrepareResponse
    {
        [ProtoMember(1)]
        public string StartUrl { get; set; }

        /// <summary>
        /// The ProtectedState returned here has a same-named field on DOidcLoginRequest, and that
        /// shared value ties the prepare step to the later login call.
        /// </summary>
        [ProtoMember(2)]
        public string ProtectedState { get; set; }
    }

    [ProtoContract]
    public sealed class DOidcAuthorityResponse
    {
        [ProtoMember(1)]
        public string Authority { get; set; }
    }

    [ProtoContract]
    public sealed class DServerInfoResponse
    {
        [ProtoMember(1)]
        public string Name { get; set; }

        [ProtoMember(2)]
        public string Version { get; set; }

        [ProtoMember(3)]
        public string OidcAuthorityName { get; set; }

        [ProtoMember(4)]
        public DAuthenticationMode AuthenticationMode { get; set; }
    }

    [ProtoContract]
    public sealed class DOidcLoginRequest
    {
        [ProtoMember(1)]
        public string ProtectedState { get; set; }

        [ProtoMember(2)]
        public string Data { get; set; }
    }

    [ProtoContract]
    public class DRefreshRequest
    {
        [ProtoMember(1)]
        public string RefreshToken { get; set; }
    }

    [ProtoContract]
    public sealed class DPeopleResponse
    {
        [ProtoMember(1)]
        public List<DPerson> People { get; set; } = new List<DPerson>();
    }

    [ProtoContract]
    public sealed class DOrganisationUnitsResponse
    {
        [ProtoMember(1)]
        public List<DOrganisationUnit> OrganisationUnits { get; set; } = new List<DOrganisationUnit>();
    }

    [ProtoContract]
    public sealed class DMetadataResponse
    {
        [ProtoMember(1)]
        public DMetadata Metadata { get; set; }
    }

    /// <summary>
    /// Because this is a flags enum, values combine bitwise: InheritableOnly | PermanentOnly = 3,
    /// and None (0) means neither bit is set.
    /// </summary>
    [ProtoContract]
    [Flags]
    public enum DAccessFlags
    {
        None = 0,
        InheritableOnly = 1,
        PermanentOnly = 2,

    }

    [ProtoContract]
    public enum DActiveSessionChangeKind
    {
        /// <summary>
        /// Zero is the default of an unset enum field, so a missing value decodes as Unspecified
        /// rather than as a real state. The other zero-based enums below follow the same rule.
        /// </summary>
        Unspecified = 0,
        Opened = 1,
        Closed = 2
    }

    [ProtoContract]
    public enum DAdminNotificationTopic
    {
        Unspecified = 0,
        Databases = 1,
        People = 2,
        OrganisationUnits = 3,
        Metadata = 4,
        Reservations = 5,
        IndexingStates = 6,
        ActiveSessions = 7,
        LicenseConsumptions = 8,
        Licenses = 9
    }

    /// <summary>
    /// The values are powers of two so that several modes can be reported at once. For example,
    /// Pilot | Oidc = 9, and None (0) means no mode is set. Test membership with a bitwise AND or
    /// HasFlag, not with equality.
    /// </summary>
    [ProtoContract]
    [Flags]
    public enum DAuthenticationMode
    {
        None = 0,
        Pilot = 1,
        Ldap = 2,
        Ad = 4,
        Oidc = 8
    }

    [ProtoContract]
    public enum DCommandResultStatus
    {
        Unspecified = 0,
        Success = 1,
        Error = 2
    }

    /// <summary>
    /// These are the values carried in DMessageEvent.Kind.
    /// </summary>
    [ProtoContract]
    public enum DMessageEventKind
    {
        Unspecified = 0,
        Messages = 1,
        Typing = 2,
        PersonOnline = 3,
        PersonOffline = 4,
        Synchronized = 5
    }

    [ProtoContract]
    public enum DNotificationTopic
    {
        Unspecified = 0,
        Changesets = 1,
        OrganisationUnits = 2,
        People = 3,
        Metadata = 4,
        Settings = 5
    }
}
