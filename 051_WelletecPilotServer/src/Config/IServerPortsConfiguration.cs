/*
 * Holds the HTTP and HTTPS port numbers as settable integers.
 */
namespace Welletec.Pilot.Server.Config
{
  public interface IServerPortsConfiguration
  {
    int HttpProtocolPort { get; set; }

    int HttpsProtocolPort { get; set; }
  }
}
