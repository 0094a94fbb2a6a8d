/*
 * Distinguishes client and server-admin gRPC sessions, with Unknown as the enum's default value.
 */
namespace Welletec.Pilot.Server.Core.gRPC
{
    public enum GrpcSessionKind
    {
        Unknown,
        Client,
        ServerAdmin
    }
}
