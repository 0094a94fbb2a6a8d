/*
 * Internal provider of a server info string and of URLs wrapped as HtmlOrUrl.
 */
using Welletec.Pilot.Server.Transport;

namespace Welletec.Pilot.Server.Info
{
    internal interface IServerInfo
    {
        string GetServerInfo();
        HtmlOrUrl GetUrls(string url);
    }
}
