// Stand-in for Pri.LongPath.File (the Pri.LongPath library, not served by any registry).
// Each member hands on to System.IO.File.
using System.IO;

namespace Pri.LongPath
{
    /// <summary>
    /// Pri.LongPath exists so that paths longer than the Windows MAX_PATH limit work. This stub
    /// adds nothing of its own, so such paths behave exactly as System.IO.File and the runtime's
    /// own long-path support allow.
    /// </summary>
    public static class File
    {
        public static bool Exists(string path) => System.IO.File.Exists(path);

        public static FileStream Create(string path) => System.IO.File.Create(path);

        public static void Delete(string path) => System.IO.File.Delete(path);

        public static void Move(string sourceFileName, string destFileName) => System.IO.File.Move(sourceFileName, destFileName);

        public static FileAttributes GetAttributes(string path) => System.IO.File.GetAttributes(path);

        public static void SetAttributes(string path, FileAttributes fileAttributes) => System.IO.File.SetAttributes(path, fileAttributes);

        public static FileStream Open(string path, FileMode mode) => System.IO.File.Open(path, mode);

        public static FileStream Open(string path, FileMode mode, FileAccess access) => System.IO.File.Open(path, mode, access);

        public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share) => System.IO.File.Open(path, mode, access, share);

        public static byte[] ReadAllBytes(string path) => System.IO.File.ReadAllBytes(path);

        public static void WriteAllBytes(string path, byte[] bytes) => System.IO.File.WriteAllBytes(path, bytes);

        public static void Copy(string sourceFileName, string destFileName) => System.IO.File.Copy(sourceFileName, destFileName);

        public static System.DateTime GetLastAccessTimeUtc(string path) => System.IO.File.GetLastAccessTimeUtc(path);

        public static System.DateTime GetLastWriteTimeUtc(string path) => System.IO.File.GetLastWriteTimeUtc(path);

        public static System.DateTime GetCreationTimeUtc(string path) => System.IO.File.GetCreationTimeUtc(path);

        public static void SetLastAccessTimeUtc(string path, System.DateTime time) => System.IO.File.SetLastAccessTimeUtc(path, time);

        public static void SetLastWriteTimeUtc(string path, System.DateTime time) => System.IO.File.SetLastWriteTimeUtc(path, time);

        public static void SetCreationTimeUtc(string path, System.DateTime time) => System.IO.File.SetCreationTimeUtc(path, time);
    }
}
