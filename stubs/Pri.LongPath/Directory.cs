// Stand-in for Pri.LongPath.Directory (the Pri.LongPath library, not served by any registry).
// Each member hands on to System.IO.Directory.
using System.IO;

namespace Pri.LongPath
{
    public static class Directory
    {
        public static bool Exists(string path) => System.IO.Directory.Exists(path);

        public static System.IO.DirectoryInfo CreateDirectory(string path) => System.IO.Directory.CreateDirectory(path);

        public static string[] GetFiles(string path) => System.IO.Directory.GetFiles(path);
    }
}
