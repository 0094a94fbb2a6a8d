using System.Xml.Serialization;

namespace Welletec.Pilot.BimConverters.Core
{
    /// <summary>
    /// The settings a converter offers, under its title, as the BIM global settings object keeps
    /// them for a file extension ("ifc_converter_config"): XML through the shared Serializer.
    /// </summary>
    public class ConverterGlobalSettingsDescriptor
    {
        public static readonly XmlSerializer Serializer = new XmlSerializer(typeof(ConverterGlobalSettingsDescriptor));

        public string ConverterTitle { get; set; }

        public ConverterSettingDescriptor[] Settings { get; set; }
    }
}
