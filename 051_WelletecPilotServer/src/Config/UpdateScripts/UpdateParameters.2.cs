/*
 * Carries the loaded settings document and its directory to each update script.
 */
using System.Xml;

namespace Welletec.Pilot.Server.Config.UpdateScripts
{
    public class UpdateParameters
    {
        public XmlDocument Configuration { get; set; }
        public string Directory { get; set; }
    }
}
