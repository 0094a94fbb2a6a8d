using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// S3 volume with a writable flag. Status starts Valid and becomes WriteAccessForbidden when its
    /// marker cannot be confirmed in the bucket (the marker check changes it only on failure).
    /// </summary>
    class FileArchiveS3Writable : FileArchiveS3, IWritableFileArchive
    {

        public FileArchiveS3Writable(string bucketName, string accessKeyId, string secretAccessKey, string url, string rootFolder,
            string tempFolder, bool isVirtualHostedStyle, string region, Guid id)
            : base(bucketName, accessKeyId, secretAccessKey, url, rootFolder, tempFolder, isVirtualHostedStyle, region, id)
        {
            Status = Verification.Valid;
        }

        public bool IsWritable { get; set; }

        public Verification Status { get; set; }
    }
}
