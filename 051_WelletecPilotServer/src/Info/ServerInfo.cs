/*
 * Reports the server's own details and resolves URL handlers. GetServerInfo reads the name and
 * version of the entry assembly, falling back to the executing assembly when there is no entry
 * assembly. It adds the name of the OIDC server from the admin manager, which is null when none is
 * returned, and the configured authentication mode. It returns them as indented JSON. GetUrls
 * passes a URL and the configured URL handlers to CustomProtocolConverter.
 */
using System.Reflection;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Server.Config;
using Welletec.Pilot.Server.Transport;

namespace Welletec.Pilot.Server.Info
{
    class ServerInfo : IServerInfo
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
            var server = _serverAdminManager.GetOidcServer();
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            var name = assembly.GetName();
            var info = new PilotServerInfo() { Name = name.Name, Version = name.Version.ToString(), OidcAuthorityName = server?.Name, AuthenticationMode = _authenticationMode};
            return Newtonsoft.Json.JsonConvert.SerializeObject(info, Newtonsoft.Json.Formatting.Indented);
        }

        public HtmlOrUrl GetUrls(string url)
        {
            return CustomProtocolConverter.GetUrls(url, _urlHandlerConfiguration.GetUrlHandlers());
        }
    }
}
