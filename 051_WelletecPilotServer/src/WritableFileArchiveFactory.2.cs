/*
 * Builds a writable file archive, either S3-backed or folder-based, from a parameter object or a
 * stored record.
 */
using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    public class WritableFileArchiveFactory : IWritableFileArchiveFactory
    {
        public IWritableFileArchive CreateFromParameter(IFileArchiveParameter parameter)
        {
            switch (parameter)
            {
                // The parameter's secret key is decrypted here, whereas CreateFromRecord passes
                // the record's SecretAccessKey through unchanged.
                case FileArchiveParametersS3 faS3:
                    return new FileArchiveS3Writable(faS3.Bucket, faS3.AccessKeyId, faS3.EncryptedSecretAccessKey.DecryptAes(), faS3.Url, faS3.Folder, faS3.TempFolderPath, faS3.IsVirtualHostedStyle, faS3.Region, faS3.Id);

                case FileArchiveParameters fs:
                    return new FileArchiveWritable(fs.Folder, fs.Id, true);

                default:
                    throw new ArgumentException("Unknown parameter type");
            }
        }

        public IWritableFileArchive CreateFromRecord(FileArchiveRecord record, Guid id)
        {
            // A record without an access key id becomes a folder archive at record.Path; otherwise
            // it becomes an S3 archive that uses Path as its folder.
            if (string.IsNullOrEmpty(record.AccessKeyId))
            {
                return new FileArchiveWritable(record.Path, id, true);
            }

            return new FileArchiveS3Writable(record.Bucket, record.AccessKeyId, record.SecretAccessKey, record.Url, record.Path, record.TempFolder, record.IsVirtualHostedStyle, record.Region, id);
        }
    }
}
