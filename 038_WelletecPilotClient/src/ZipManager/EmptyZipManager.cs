/*
 * An IZipManager whose members all do nothing, so callers get no archives, no extracted files and
 * no errors.
 */
namespace Welletec.Pilot.Client.ZipManager
{
    public class EmptyZipManager : IZipManager
    {
        public void CompressToZip(string name, string directory)
        {
        }

        public void Unzip(string filepath, string outputDirectory)
        {
        }

        public void Unzip(string outputDirectory)
        {
        }

        public void SetCurrentFile(string filePath)
        {
        }
    }
}
