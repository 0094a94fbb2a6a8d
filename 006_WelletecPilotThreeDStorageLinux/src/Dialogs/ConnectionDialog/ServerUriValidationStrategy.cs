/*
 * Checks a server address with ConnectionValidator, and fetches server details with one HTTP GET
 * whose JSON body is deserialized into PilotServerInfo.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Newtonsoft.Json;

namespace Welletec.Pilot.ThreeDStorageLinux.Dialogs.ConnectionDialog
{
    internal class ServerUriValidationStrategy : IServerUriValidationStrategy
    {
        public bool Validate(string serverUri)
        {
            return ConnectionValidator.IsValidUrlToDatabase(serverUri);
        }

        public async Task<PilotServerInfo> RequestPilotServerInfoAsync(string serverUri)
        {
            // A new cookie container per call keeps cookies from one request out of the next; the
            // proxy is bypassed.
            var cookieContainer = new CookieContainer();
            var handler = new HttpClientHandler()
            {
                UseCookies = true,
                CookieContainer = cookieContainer,
                UseProxy = false
            };
            using var client = new HttpClient(handler);

            // GetStringAsync throws on a non-success status, so the caller sees an exception
            // rather than null.
            var result = await client.GetStringAsync(serverUri);
            var props = JsonConvert.DeserializeObject<PilotServerInfo>(result);

            return props;
        }
    }
}
