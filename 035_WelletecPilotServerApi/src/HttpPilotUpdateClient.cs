using System.Net;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server.Api
{
    /// <summary>
    /// The connection the updaters use: the server's update api, whose progress comes back on the
    /// given IServerUpdateCallback.
    /// </summary>
    public class HttpPilotUpdateClient : HttpPilotClient
    {
        public HttpPilotUpdateClient(string url, IWebProxy proxy)
            : base(url, proxy)
        {
        }

        public IServerUpdateApi GetServerUpdateApi(IServerUpdateCallback callback)
        {
            if (callback != null)
                RegisterCallback(callback);
            return Get<IServerUpdateApi>();
        }
    }
}
