/*
 * Describes a server by its name, version, OIDC authority name and authentication mode. Json.NET
 * serializes the mode as its enum name rather than as a number.
 */
using Welletec.Pilot.Common.Connection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Welletec.Pilot.Common
{
    public class PilotServerInfo
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string OidcAuthorityName { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public AuthenticationMode AuthenticationMode { get; set; }
    }
}
