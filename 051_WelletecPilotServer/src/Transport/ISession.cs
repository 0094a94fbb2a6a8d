/*
 * A session that makes calls carrying a bearer token and exposes its token, server info and URLs.
 */
using System.Threading.Tasks;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Server.Transport
{
    public interface ISession
    {
        Task<object> CallAsync(ICallData request, string bearerToken);
        string Token { get; }

        string GetServerInfo();
        HtmlOrUrl GetUrls(string url);
    }
}
