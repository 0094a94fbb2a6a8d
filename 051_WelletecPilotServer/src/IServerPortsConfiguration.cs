/*
 * Exposes settable HTTP and HTTPS port numbers for the server.
 */
namespace Welletec.Pilot.Server
{
    public interface IServerPortsConfiguration
    {
        int HttpProtocolPort { get; set; }

        int HttpsProtocolPort { get; set; }
    }
}
