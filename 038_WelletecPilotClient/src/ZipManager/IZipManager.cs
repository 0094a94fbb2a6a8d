namespace Welletec.Pilot.Client.ZipManager
{
    /// <summary>
    /// Packs a folder into a ZIP archive and unpacks archives (the client's export and templates use it).
    /// </summary>
    public interface IZipManager
    {
        void CompressToZip(string pathToZip, string directoryToZip);

        void Unzip(string filepath, string outputDirectory);

        /// <summary>
        /// Unpacks the archive set by SetCurrentFile.
        /// </summary>
        void Unzip(string outputDirectory);

        void SetCurrentFile(string filePath);
    }
}
