using System;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Pipes
{
    /// <summary>
    /// Turns the URL of an S3 file archive folder, as given to the pipe commands, into a file
    /// archive record.
    /// </summary>
    internal static class S3StringExtensions
    {
        /// <summary>
        /// Path style: "https://host:port/bucket/folder/sub" gives endpoint "https://host:port",
        /// bucket "bucket" and path "folder/sub". Virtual-hosted style: the bucket is the first label
        /// of the host, "https://bucket.host/folder" gives endpoint "https://host", bucket "bucket"
        /// and path "folder". Empty path segments are dropped.
        /// </summary>
        public static FileArchiveRecord ParseS3String(this string url, bool isVirtualHosted, string accessKeyId,
            string secretAccessKey, string tempFolder, string region)
        {
            var uri = new Uri(url);
            var port = uri.IsDefaultPort ? "" : $":{uri.Port}";
            var segments = uri.Segments.Select(s => s.Trim('/')).Where(s => !string.IsNullOrEmpty(s)).ToArray();

            string host;
            string bucket;
            if (isVirtualHosted)
            {
                var dot = uri.Host.IndexOf('.');
                if (dot <= 0 || dot == uri.Host.Length - 1)
                    throw new ArgumentException("URL host does not contain bucket name");
                bucket = uri.Host.Substring(0, dot);
                host = uri.Host.Substring(dot + 1);
            }
            else
            {
                if (segments.Length < 1)
                    throw new ArgumentException("URL does not contain bucket name");
                bucket = segments[0];
                segments = segments.Skip(1).ToArray();
                host = uri.Host;
            }

            return new FileArchiveRecord(string.Join("/", segments), uri.Scheme + "://" + host + port,
                accessKeyId, secretAccessKey, bucket, tempFolder)
            {
                IsVirtualHostedStyle = isVirtualHosted,
                Region = region
            };
        }
    }
}
