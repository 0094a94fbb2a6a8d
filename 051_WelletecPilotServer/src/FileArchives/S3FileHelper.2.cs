/*
 * Wraps one S3 client and bucket and offers the file operations the archive code needs: existence
 * checks, prefix deletes, text writes, key listings, downloads and uploads. The static members
 * work without an instance. PathConvertToS3 turns Windows-style paths into S3 keys, and
 * ValidateS3FileArchivePathAsync checks an archive record's connection settings before use.
 */
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.FileArchives
{
    class S3FileHelper
    {
        private readonly AmazonS3Client _s3Client;
        private readonly string _bucketName;

        public S3FileHelper(AmazonS3Client s3Client,
            string bucketName)
        {
            _s3Client = s3Client;
            _bucketName = bucketName;
        }

        /// <summary>
        /// Only swaps separators, for example "temp\abc" becomes "temp/abc". Other characters are
        /// left as they are.
        /// </summary>
        public static string PathConvertToS3(string path)
        {
            return path.Replace('\\', '/');
        }

        /// <summary>
        /// Creates a client from the record and lists its buckets, so bad credentials, an
        /// unreachable URL or a missing bucket list all surface here as PilotServerException.
        /// </summary>
        public static async Task ValidateS3FileArchivePathAsync(FileArchiveRecord record)
        {
            IEnumerable<string> buckets;

            try
            {
                using var s3Client = S3ClientFactory.GetS3Client(record.Url, record.AccessKeyId, record.SecretAccessKey, record.Region, record.IsVirtualHostedStyle);
                var listBucketsResponse = await s3Client.ListBucketsAsync();
				if (listBucketsResponse.Buckets is null)
				{
					throw new Exception("Can not find bucket on S3 server.");
				}
				buckets = listBucketsResponse.Buckets.Select(x => x.BucketName);
			}
            catch (AmazonS3Exception ex)
            {
                throw new PilotServerException($"S3 server exception: {ex.Message}");
            }
            catch (Exception e)
            {
                throw new PilotServerException(e.Message);
            }

            // With virtual-hosted style the bucket name is not checked against the listed buckets.
            if (record.IsVirtualHostedStyle)
            {
                return;
            }

            // The bucket name must match a listed bucket exactly, including letter case.
            if (buckets.FirstOrDefault(x => x == record.Bucket) == null)
                throw new PilotServerException($"The specified bucket name [{record.Bucket}] does not exists.");

        }

        /// <summary>
        /// Reads only the object's metadata. A zero-length object is reported as not existing, and
        /// only a NotFound error maps to false; other S3 errors propagate.
        /// </summary>
        public async Task<bool> IsFileExistAsync(string path)
        {
            try
            {
                var metadata = await _s3Client.GetObjectMetadataAsync(_bucketName, path);

                return metadata.ContentLength > 0;
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes every object whose key starts with the given path, so "temp/a" also removes
        /// "temp/ab". Any exception from listing or deleting is caught and dropped, so callers
        /// never see a failure.
        /// </summary>
        public async Task DeleteFileSafeAsync(string path)
        {
            try
            {
                var listResponse = await _s3Client.ListObjectsV2Async(new ListObjectsV2Request
                {
                    BucketName = _bucketName,
                    Prefix = path
                });

                await _s3Client.DeleteObjectsAsync(new DeleteObjectsRequest
                {
                    BucketName = _bucketName,
                    Objects = listResponse.S3Objects
                            .Select(x => new KeyVersion
                            {
                                ETag = x.ETag,
                                Key = x.Key
                            }).ToList()
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stores the string as UTF-8 bytes under the given key, overwriting any existing object
        /// with that key.
        /// </summary>
        public async Task WriteToFileAsync(string filePath, string dataToWrite)
        {

            using var stream = new MemoryStream(Encoding.UTF8.GetBytes(dataToWrite));
            var request = new PutObjectRequest
            {
                BucketName = _bucketName,
                Key = filePath,
                InputStream = stream,
            };

            await _s3Client.PutObjectAsync(request);
        }

        /// <summary>
        /// Returns full object keys under the prefix, optionally only those ending with the given
        /// suffix such as ".json". The result is null when the response has no object list.
        /// </summary>
        public async Task<List<string>> GetFilesListAsync(string path, string extension = null)
        {
            var listObjectRequest = new ListObjectsV2Request
            {
                BucketName = _bucketName,
                Prefix = path
            };


            var filesList = (await _s3Client.ListObjectsV2Async(listObjectRequest))
                .S3Objects?.Where(x => extension is null || x.Key.EndsWith(extension));
            var files = filesList?.Select(x => x.Key).ToList();

            return files;
        }

        /// <summary>
        /// TransferUtility writes the object straight to the local path.
        /// </summary>
        public async Task DownloadFileAsync(string filePath, string destinationFilePath)
        {
            using var fileTransferUtility = new TransferUtility(_s3Client);
            await fileTransferUtility.DownloadAsync(
                new TransferUtilityDownloadRequest
                {
                    BucketName = _bucketName,
                    Key = filePath,
                    FilePath = destinationFilePath
                });
        }

        /// <summary>
        /// TransferUtility picks a single or multipart upload from the file size.
        /// </summary>
        public async Task UploadFileToS3BySizeAsync(string tempStorage, string destFile)
        {
            using var fileTransferUtility = new TransferUtility(_s3Client);
            await fileTransferUtility.UploadAsync(tempStorage, _bucketName, destFile);
        }
    }
}
