using ProtoBuf;

namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// Outcome of a sign-in through an OpenID Connect provider: the login the session was signed
    /// in as and the provider's tokens, which the client keeps (the server keeps none of them).
    /// </summary>
    [ProtoContract]
    public class DOidcLoginResult
    {
        [ProtoMember(1)]
        public string Login { get; set; }

        [ProtoMember(2)]
        public string AccessToken { get; set; }

        [ProtoMember(3)]
        public string RefreshToken { get; set; }

        /// <summary>
        /// Passed back to PrepareOidcLogoutAsync when signing out.
        /// </summary>
        [ProtoMember(4)]
        public string IdentityToken { get; set; }
    }
}
