/*
 * Adds to the S3 archive the mutable writable flag and verification status that the multivolume
 * container sets at runtime.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    internal class FileArchiveS3Writable:FileArchiveS3, IWritableFileArchive
    {
        public FileArchiveS3Writable(string bucketName, string accessKeyId, string secretAccessKey,
        string url, string rootFolder, string tempFolder, bool isVirtualHostedStyle, string region, Guid id)
            : base (bucketName, accessKeyId, secretAccessKey, url, rootFolder, tempFolder, isVirtualHostedStyle, region, id)
        {
            // Starts as valid; a failed marker write later sets `Verification.Error`.
            Status = Verification.Valid;
        }
        public bool IsWritable { get; set; }
        public Verification Status { get; set; }
    }
}
