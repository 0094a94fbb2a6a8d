using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// Signs in through the server's OIDC provider in the system browser: the server prepares the
    /// login for a redirect to a loopback address this helper listens on, and processes the
    /// provider's answer to that address into the tokens.
    /// </summary>
    public static class OidcAuthHelper
    {
        public static async Task<DOidcLoginResult> AuthOidcAsync(IAuthenticationAsyncApi authApi)
        {
            var redirectUrl = $"http://127.0.0.1:{GetFreePort()}/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(redirectUrl);
                listener.Start();
                var startUrl = await authApi.PrepareOidcLoginAsync(redirectUrl);
                Process.Start(new ProcessStartInfo(startUrl) { UseShellExecute = true });

                var context = await listener.GetContextAsync();
                var response = context.Request.Url.ToString();
                var page = Encoding.UTF8.GetBytes("<html><body>You may close this window.</body></html>");
                context.Response.ContentType = "text/html; charset=utf-8";
                context.Response.ContentLength64 = page.Length;
                await context.Response.OutputStream.WriteAsync(page, 0, page.Length);
                context.Response.Close();

                return await authApi.ProcessOidcLoginAsync(response);
            }
        }

        private static int GetFreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
