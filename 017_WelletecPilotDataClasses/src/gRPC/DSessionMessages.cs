/*
 * Protobuf contracts for signing in with a DLoginRequest, OIDC or Kerberos. Each request type
 * pairs its credential part with a shared DAuthenticationContext. DAuthenticationResponse holds
 * tokens and a DSessionInfo, and DKerberosAuthenticationResponse wraps one next to a server token.
 * DPluginLicenseRequest carries only a license type, and its acquire reply is empty.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public class DAuthenticationResponse
    {
        [ProtoMember(1)]
        public DAuthenticationTokensResult TokensResult { get; set; }

        [ProtoMember(2)]
        public DSessionInfo SessionInfo { get; set; }
    }

    [ProtoContract]
    public class DSessionInfo
    {
        [ProtoMember(1)]
        public Guid SessionId { get; set; }

        [ProtoMember(2)]
        public int LicenseType { get; set; }

        /// <summary>
        /// Null by default, so protobuf-net writes this field only when a license record has been
        /// set.
        /// </summary>
        [ProtoMember(3)]
        public LicenseExternalData ConsumedLicenseInformation { get; set; } = null;
    }

    [ProtoContract]
    public class DAuthenticationContext
    {
        [ProtoMember(1)]
        public string DatabaseName { get; set; }

        /// <summary>
        /// Nullable, so protobuf-net leaves the field off the wire when no license type is given,
        /// and a receiver can tell that apart from an explicit 0.
        /// </summary>
        [ProtoMember(2)]
        public int? LicenseType { get; set; }

        [ProtoMember(3)]
        public string SelfIdentity { get; set; }
    }

    [ProtoContract]
    public class DAuthenticationRequest
    {
        [ProtoMember(1)]
        public DLoginRequest LoginRequest { get; set; }

        [ProtoMember(2)]
        public DAuthenticationContext AuthenticationContext { get; set; }
    }

    [ProtoContract]
    public sealed class DOidcAuthenticationRequest
    {
        [ProtoMember(1)]
        public DOidcLoginRequest OidcLoginRequest { get; set; }

        [ProtoMember(2)]
        public DAuthenticationContext AuthenticationContext { get; set; }
    }

    [ProtoContract]
    public sealed class DKerberosAuthenticationRequest
    {
        /// <summary>
        /// Raw Kerberos token bytes, sent with a login and the shared context; ServerToken in the
        /// response carries token bytes back.
        /// </summary>
        [ProtoMember(1)]
        public byte[] Token { get; set; }

        [ProtoMember(2)]
        public string Login { get; set; }

        [ProtoMember(3)]
        public DAuthenticationContext AuthenticationContext { get; set; }
    }

    [ProtoContract]
    public sealed class DKerberosAuthenticationResponse
    {
        [ProtoMember(1)]
        public byte[] ServerToken { get; set; }

        [ProtoMember(2)]
        public DAuthenticationResponse Result { get; set; }
    }

    [ProtoContract]
    public sealed class DPluginLicenseRequest
    {
        [ProtoMember(1)]
        public int LicenseType { get; set; }
    }

    [ProtoContract]
    public sealed class DPluginLicenseAcquireResponse
    {

    }
}
