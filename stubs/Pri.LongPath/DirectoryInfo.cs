// Stand-in for Pri.LongPath.DirectoryInfo (the Pri.LongPath library, not served by any registry).
// Each member hands on to System.IO.DirectoryInfo.
using System.IO;

namespace Pri.LongPath
{
    public class DirectoryInfo
    {
        private readonly System.IO.DirectoryInfo _info;

        public DirectoryInfo(string path)
        {
            _info = new System.IO.DirectoryInfo(path);
        }

        public FileAttributes Attributes
        {
            get => _info.Attributes;
            set => _info.Attributes = value;
        }

        public void Delete(bool recursive) => _info.Delete(recursive);
    }
}
