/*
 * Exposes the settable HTTP and HTTPS port numbers of a server configuration.
 */
namespace Welletec.Pilot.Server
{
    public interface IServerConfiguration
    {
        int HttpProtocolPort { get; set; }
        int HttpsProtocolPort { get; set; }
    }
}
