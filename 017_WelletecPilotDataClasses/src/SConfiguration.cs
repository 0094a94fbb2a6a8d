namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Root of an exported configuration file (XmlSerializer); it carries the metadata.
    /// </summary>
    public class SConfiguration
    {
        public DMetadata Metadata { get; set; }
    }
}
