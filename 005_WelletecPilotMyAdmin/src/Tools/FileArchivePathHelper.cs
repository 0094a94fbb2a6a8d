/*
 * Builds a FileArchiveRecord from a matched archive path. For S3 paths, it splits the URL into an
 * endpoint, a bucket and a key path, and passes along the credentials and temp folder. Other paths
 * use the remote file system's parent folder.
 */
using System;
using System.Linq;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin.Tools
{
    internal static class FileArchivePathHelper
    {
        public static FileArchiveRecord GetFaRecord(FaPathMatchedViewModel fa, IRemoteFileSystem remoteFileSystem)
        {
            if (fa.IsS3TypeSelected)
            {
                var s3fa = ParseS3String(fa.Path);
                return new FileArchiveRecord(s3fa.GetParentFolder(), s3fa.Url,
                    fa.S3AccessKeyId, fa.S3SecretAccessKey, s3fa.Bucket, fa.TempFolderPath);
            }

            return new FileArchiveRecord(remoteFileSystem.GetParentFolder(fa.Path));
        }

        public static S3Fa ParseS3String(string url)
        {
            var uri = new Uri(url);

            var port = uri.IsDefaultPort ? "" : $":{uri.Port}";

            var segments = uri.Segments.Select(s => s.Trim('/')).Where(s => !string.IsNullOrEmpty(s)).ToArray();

            // A URL with no path segments has no bucket, so it is rejected.
            if (segments.Length < 1)
                throw new ArgumentException("URL does not contain bucket name");

            var bucket = segments[0];
            var path = string.Join("/", segments.Skip(1));
            return new S3Fa
            {
                Url = uri.Scheme + "://" + uri.Host + port,
                Bucket = bucket,
                Path = path
            };
        }
    }

    public class S3Fa
    {
        public string Bucket { get; set; }
        public string Path { get; set; }
        public string Url { get; set; }

        public string GetParentFolder()
        {
            // Drops the last segment, so "x/y.txt" becomes "x". A single segment or an empty Path
            // yields "".
            var ary = Path.Split('/');
            return string.Join("/", ary.Take(ary.Length - 1));
        }
    }
}
