/*
 * Protobuf-contract administrative event kinds, numbered explicitly from 1, so zero matches none.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public enum AdminEventKind
    {
        Login = 1,
        Logout = 2,
        FailedLogin = 3,
        AdminAdded = 4,
        AdminRemoved = 5,
        AdminChanged = 6,
    }
}
