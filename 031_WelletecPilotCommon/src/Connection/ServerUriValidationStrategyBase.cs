using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Common.Connection
{
    /// <summary>
    /// Checks the address typed in the connection dialog and asks the server about itself (its
    /// single sign-on authority).
    /// </summary>
    public abstract class ServerUriValidationStrategyBase
    {
        public abstract bool Validate(string serverUri);

        /// <summary>
        /// The server's own answer at its base address; the system proxy is not used and no
        /// cookies carry between calls. A non-success status throws.
        /// </summary>
        public virtual async Task<PilotServerInfo> RequestPilotServerInfoAsync(string serverUri)
        {
            var handler = new HttpClientHandler { UseCookies = true, CookieContainer = new CookieContainer(), UseProxy = false };
            using (var client = new HttpClient(handler))
            {
                var result = await client.GetStringAsync(serverUri).ConfigureAwait(false);
                return JsonConvert.DeserializeObject<PilotServerInfo>(result);
            }
        }
    }
}
