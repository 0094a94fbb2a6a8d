/*
 * Builds the server's public description and resolves URLs against the configured URL handlers.
 * GetServerInfo takes three things and returns them as indented JSON: the name and version of the
 * entry assembly, the name of the OIDC server reported by the admin manager, and the
 * authentication mode given at construction. GetUrls passes a URL together with the configured
 * handlers to CustomProtocolConverter.
 */
using System.Reflection;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Server.Config;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Transport;
using Welletec.Pilot.Transport;
using Newtonsoft.Json;

namespace Welletec.Pilot.Server.Info
{
    internal class ServerInfo : IServerInfo
    {
        private readonly IServerAdminManager _serverAdminManager;
        private readonly IUrlHandlerConfiguration _urlHandlerConfiguration;
        private readonly AuthenticationMode _authenticationMode;

        public ServerInfo(IServerAdminManager serverAdminManager, IUrlHandlerConfiguration urlHandlerConfiguration, AuthenticationMode authenticationMode)
        {
            _serverAdminManager = serverAdminManager;
            _urlHandlerConfiguration = urlHandlerConfiguration;
            _authenticationMode = authenticationMode;
        }

        public string GetServerInfo()
        {
            var authority = _serverAdminManager.GetOidcServer();
            // GetEntryAssembly can return null, for example when the process was started from
            // unmanaged code, so the executing assembly is used instead.
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            var name = assembly.GetName();

            // If GetOidcServer returns null, OidcAuthorityName is left null instead of throwing.
            var info = new PilotServerInfo
            {
                Name = name.Name,
                Version = name.Version.ToString(),
                OidcAuthorityName = authority?.Name,
                AuthenticationMode = _authenticationMode
            };
            return JsonConvert.SerializeObject(info, Formatting.Indented);
        }

        public HtmlOrUrl GetUrls(string url)
        {
            return CustomProtocolConverter.GetUrls(url, _urlHandlerConfiguration.GetUrlHandlers());
        }
    }
}
