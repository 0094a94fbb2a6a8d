namespace Welletec.Pilot.Client.Controls.ExtensionsExplorer
{
    /// <summary>
    /// What an extension package's configuration file tells of the extension: the name that goes
    /// into the extension object's name attribute and the version that ToString gives for its
    /// additional information attribute.
    /// </summary>
    internal class ExtractedExtensionInfo
    {
        public ExtractedExtensionInfo(string name, string version)
        {
            Name = name;
            Version = version;
        }

        public string Name { get; }

        public string Version { get; }

        public override string ToString()
        {
            return Version ?? string.Empty;
        }
    }
}
