using ProtoBuf;

namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// Answer to one step of a Windows negotiation: the token to hand to the client's security
    /// context, and whether another client token is expected.
    /// </summary>
    [ProtoContract]
    public class DAcceptTokenResult
    {
        /// <summary>
        /// Null once the context is accepted.
        /// </summary>
        [ProtoMember(1)]
        public byte[] ServerToken { get; set; }

        [ProtoMember(2)]
        public bool ContinueNeeded { get; set; }
    }
}
