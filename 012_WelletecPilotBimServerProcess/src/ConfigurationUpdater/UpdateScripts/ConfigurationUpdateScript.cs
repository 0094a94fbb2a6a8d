/*
 * Base for update scripts: Version is the number recorded after Update has changed the document.
 */
using System.Xml;

namespace Welletec.Pilot.BimServer.Process.ConfigurationUpdater.UpdateScripts
{
    public abstract class ConfigurationUpdateScript: IConfigurationUpdateScript
    {
        public abstract int Version { get; }
        public abstract void Update(XmlDocument configurationXmlDocument);
    }
}
