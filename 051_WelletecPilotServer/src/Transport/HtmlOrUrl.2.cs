/*
 * Holds a URL and an HTML string, as returned by ServerInfo.GetUrls.
 */
using System.Text.Json.Serialization;

namespace Welletec.Pilot.Server.Transport
{
    public class HtmlOrUrl
    {
        public string Url { get; set; }
        public string Html { get; set; }
    }
}
