using ProtoBuf;

namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// Outcome of refreshing OpenID Connect tokens; on IsError the tokens are not set.
    /// </summary>
    [ProtoContract]
    public class DOidcRefreshTokenResult
    {
        [ProtoMember(1)]
        public bool IsError { get; set; }

        [ProtoMember(2)]
        public string AccessToken { get; set; }

        [ProtoMember(3)]
        public string RefreshToken { get; set; }
    }
}
