/*
 * Holds a resolved link as either a URL or HTML.
 */
namespace Welletec.Pilot.Server.Transport
{
    public class HtmlOrUrl
    {
        public string Url { get; set; }
        public string Html { get; set; }
    }
}
