// Stand-in for Pri.LongPath.FileInfo (the Pri.LongPath library, not served by any registry).
// Each member hands on to System.IO.FileInfo.
using System.IO;

namespace Pri.LongPath
{
    public class FileInfo
    {
        private readonly System.IO.FileInfo _info;

        public FileInfo(string fileName)
        {
            _info = new System.IO.FileInfo(fileName);
        }

        public bool Exists => _info.Exists;

        public long Length => _info.Length;

        public FileStream Create() => _info.Create();
    }
}
