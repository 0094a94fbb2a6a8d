/*
 * Turns archive settings into writable file archives, choosing either an S3-backed archive or a
 * folder-backed one.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using System;

namespace Welletec.Pilot.Server
{
    public class WritableFileArchiveFactory : IWritableFileArchiveFactory
    {
        public IWritableFileArchive CreateFromParameter(IFileArchiveParameter parameter)
        {
            // S3 parameters carry an encrypted key, which is decrypted here before the archive is
            // built; any other parameter type is rejected with ArgumentException.
            switch(parameter)
            {
                case FileArchiveParametersS3 fa3:
                    return new FileArchiveS3Writable(fa3.Bucket, fa3.AccessKeyId, fa3.EncryptedSecretAccessKey.DecryptAes(), fa3.Url, fa3.Folder, fa3.TempFolderPath, fa3.IsVirtualHostedStyle, fa3.Region, fa3.Id);
                case FileArchiveParameters fa:
                    return new FileArchiveWritable(fa.Folder, fa.Id);
            }

            throw new ArgumentException("Unknown parameter type");
        }

        public IWritableFileArchive CreateFromRecord(FileArchiveRecord record, Guid id)
        {
            // A record with no access key id is built as a plain folder archive at record.Path;
            // otherwise the same Path becomes the S3 folder.
            if (string.IsNullOrEmpty(record.AccessKeyId))
                return new FileArchiveWritable(record.Path, id);

            return new FileArchiveS3Writable(record.Bucket, record.AccessKeyId, 
                                             record.SecretAccessKey, record.Url, 
                                             record.Path, record.TempFolder, 
                                             record.IsVirtualHostedStyle, record.Region, 
                                             id);
        }
    }
}
