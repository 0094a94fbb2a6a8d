// Stand-in for Pri.LongPath.Path (the Pri.LongPath library, not served by any registry).
// On .NET 10 System.IO handles long paths itself, so each member hands on to System.IO.Path.
namespace Pri.LongPath
{
    public static class Path
    {
        public static string Combine(params string[] paths) => System.IO.Path.Combine(paths);

        public static string GetDirectoryName(string path) => System.IO.Path.GetDirectoryName(path);

        public static string GetFileName(string path) => System.IO.Path.GetFileName(path);

        public static string GetFileNameWithoutExtension(string path) => System.IO.Path.GetFileNameWithoutExtension(path);

        public static string ChangeExtension(string path, string extension) => System.IO.Path.ChangeExtension(path, extension);

        public static string GetExtension(string path) => System.IO.Path.GetExtension(path);

        public static string GetRandomFileName() => System.IO.Path.GetRandomFileName();
    }
}
