using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    #region Admin authentication

    /// <summary>
    /// Wraps an ordinary login request so admin sign-in shares its field layout.
    /// </summary>
    [ProtoContract]
    public sealed class DAdminAuthenticationRequest
    {
        [ProtoMember(1)]
        public DLoginRequest LoginRequest { get; set; }
    }

    [ProtoContract]
    public sealed class DAdminOidcAuthenticationRequest
    {
        [ProtoMember(1)]
        public DOidcLoginRequest OidcLoginRequest { get; set; }
    }

    /// <summary>
    /// One step of a Kerberos exchange; the client may need several round trips before a result
    /// arrives.
    /// </summary>
    [ProtoContract]
    public sealed class DAdminKerberosAuthenticationRequest
    {
        /// <summary>
        /// Client's Kerberos token.
        /// </summary>
        [ProtoMember(1)]
        public byte[] Token { get; set; }

        /// <summary>
        /// Login the desktop client should connect with afterwards, e.g. "@DOMAIN\user".
        /// </summary>
        [ProtoMember(2)]
        public string Login { get; set; }
    }

    [ProtoContract]
    public sealed class DAdminKerberosAuthenticationResponse
    {
        /// <summary>
        /// Next Kerberos token to send back to client when ResultCode == ContinueNeeded.
        /// Empty otherwise.
        /// </summary>
        [ProtoMember(1)]
        public byte[] ServerToken { get; set; }

        /// <summary>
        /// Populated after successful authentication (ResultCode == Success).
        /// </summary>
        [ProtoMember(2)]
        public DAdminAuthenticationResponse Result { get; set; }
    }

    /// <summary>
    /// Identifies the admin session created by a successful sign-in.
    /// </summary>
    [ProtoContract]
    public sealed class DAdminSessionInfo
    {
        [ProtoMember(1)]
        public Guid SessionId { get; set; }

        [ProtoMember(2)]
        public string Login { get; set; }
    }

    /// <summary>
    /// Returns tokens together with the session they belong to.
    /// </summary>
    [ProtoContract]
    public sealed class DAdminAuthenticationResponse
    {
        /// <summary>
        /// Field numbers in these contracts are the wire identity; renumbering breaks older peers.
        /// </summary>
        [ProtoMember(1)]
        public DAuthenticationTokensResult TokensResult { get; set; }

        [ProtoMember(2)]
        public DAdminSessionInfo SessionInfo { get; set; }
    }

    #endregion
}
