/*
 * Protobuf description of a file archive location: either a file system path, or an S3 bucket with
 * its endpoint, credentials, region, addressing style and temp folder. FileArchiveType selects the
 * kind, and IsS3 reads it.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class FileArchiveRecord
    {
        [ProtoMember(1)]
        public string Path { get; set; }

        [ProtoMember(2)]
        public string Url { get; set; }

        [ProtoMember(3)]
        public string AccessKeyId { get; set; }

        [ProtoMember(4)]
        public string SecretAccessKey { get; set; }

        [ProtoMember(5)]
        public string Bucket { get; set; }

        [ProtoMember(7)]
        public string TempFolder { get; set; }

        [ProtoMember(8)]
        public bool IsVirtualHostedStyle { get; set; }

        [ProtoMember(9)]
        public string Region { get; set; }

        /// <summary>
        /// Defaults to FileSystem, so the parameterless and path-only constructors describe a file
        /// system archive.
        /// </summary>
        [ProtoMember(6)]
        public FileArchiveTypeEnum FileArchiveType { get; set; } = FileArchiveTypeEnum.FileSystem;

        public FileArchiveRecord() { }

        public FileArchiveRecord(string path)
        {
            Path = path;
        }

        /// <summary>
        /// Sets FileArchiveType to S3, but leaves Region and IsVirtualHostedStyle at null and
        /// false.
        /// </summary>
        public FileArchiveRecord(string path, string url, string accessKeyId, string secretAccessKey, string bucket, string tempFolder)
        {
            Path = path;
            Url = url;
            AccessKeyId = accessKeyId;
            SecretAccessKey = secretAccessKey;
            Bucket = bucket;
            FileArchiveType = FileArchiveTypeEnum.S3;
            TempFolder = tempFolder;
        }

        public bool IsS3 => FileArchiveType == FileArchiveTypeEnum.S3;
    }
}
