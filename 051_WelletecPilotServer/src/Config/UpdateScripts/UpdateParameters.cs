/*
 * Shared input for every update step in one run: the loaded configuration document and the
 * directory holding it.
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
