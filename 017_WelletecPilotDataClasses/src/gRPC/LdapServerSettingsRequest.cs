/*
 * Read and update contracts for LdapServer settings. The read request has no fields, the update
 * sends the settings plus a separate Password string at tag 2, and the update response is empty.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DLdapServerSettingsRequest
    {
    }

    [ProtoContract]
    public sealed class DLdapServerSettingsResponse
    {
        [ProtoMember(1)]
        public LdapServer Settings { get; set; }
    }

    [ProtoContract]
    public sealed class DLdapServerSettingsUpdateRequest
    {
        [ProtoMember(1)]
        public LdapServer Settings { get; set; }

        [ProtoMember(2)]
        public string Password { get; set; }
    }

    [ProtoContract]
    public sealed class DLdapServerSettingsUpdateResponse
    {
    }
}
