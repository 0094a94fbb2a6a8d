/*
 * Wraps an S3 client and a single bucket name so the file archive can work with plain keys: check
 * existence, delete by prefix, write text, list, download and upload. Keys are expected in S3
 * form, which PathConvertToS3 produces from backslash paths. ValidateS3FileArchivePathAsync is
 * static and builds its own short-lived client from an archive record to check connection settings
 * and the bucket.
 */
using System.IO;
using System.Linq;
using System.Text;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.FileArchives;

internal class S3FileHelper
{
    private readonly AmazonS3Client _s3Client;
    private readonly string _bucketName;

    public S3FileHelper(AmazonS3Client s3Client, string bucketName)
    {
        _s3Client = s3Client;
        _bucketName = bucketName;
    }

    /// <summary>
    /// Only swaps backslashes for slashes, so "temp\1234" becomes "temp/1234"; nothing else is
    /// normalized.
    /// </summary>
    public static string PathConvertToS3(string path)
    {
        return path.Replace('\\', '/');
    }

    /// <summary>
    /// Listing buckets tests the url and credentials together. Any failure, including a response
    /// with no bucket list, is rethrown as PilotServerException, and S3 service errors get a prefix
    /// in the message.
    /// </summary>
    public static async Task ValidateS3FileArchivePathAsync(FileArchiveRecord record)
    {
        IEnumerable<string> existingBuckets;
        try
        {
            using (var client = S3ClientFactory.GetS3Client(
                       record.Url,
                       record.AccessKeyId,
                       record.SecretAccessKey,
                       record.Region,
                       record.IsVirtualHostedStyle))
            {
                var bucketsResponse = await client.ListBucketsAsync();

                if (bucketsResponse.Buckets == null)
                    throw new Exception("Can not find bucket on S3 server.");

                existingBuckets = bucketsResponse.Buckets.Select(x => x.BucketName);
            }
        }
        catch (AmazonS3Exception exception)
        {
            var err = $"S3 server exception: {exception.Message}";
            throw new PilotServerException(err);
        }
        catch (Exception exception)
        {
            throw new PilotServerException(exception.Message);
        }

        if (record.IsVirtualHostedStyle) return; // don't need to check existing buckets since bucket specified in url
        // The bucket name must match exactly, case included.
        var bucket = existingBuckets.FirstOrDefault(x => x == record.Bucket);
        if (bucket == null)
        {
            var err = $"The specified bucket name [{record.Bucket}] does not exists.";
            throw new PilotServerException(err);
        }
    }

    /// <summary>
    /// A metadata request avoids downloading content; a zero-length object counts as absent, a 404
    /// returns false, and other S3 errors propagate.
    /// </summary>
    public async Task<bool> IsFileExistAsync(string path)
    {
        try
        {
            var response = await _s3Client.GetObjectMetadataAsync(_bucketName, path);
            return response.ContentLength > 0;
        }
        catch (AmazonS3Exception exception) when (exception.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            return false;
        }
    }

    /// <summary>
    /// Deletes every listed key that starts with path, not only an exact match, so "a/1" also
    /// removes "a/10"; any error is swallowed.
    /// </summary>
    public async Task DeleteFileSafeAsync(string path)
    {
        try
        {
            var response = await _s3Client.ListObjectsV2Async(new ListObjectsV2Request
                { BucketName = _bucketName, Prefix = path });

            await _s3Client.DeleteObjectsAsync(new DeleteObjectsRequest
            {
                BucketName = _bucketName, Objects = response.S3Objects.Select(x => new KeyVersion
                {
                    ETag = x.ETag,
                    Key = x.Key
                }).ToList()
            });
        }
        catch (Exception) { } // exception could be not exist; leave it be
    }

    /// <summary>
    /// Encodes the text as UTF-8 and puts it under the key, replacing any object already stored
    /// there.
    /// </summary>
    public async Task WriteToFileAsync(string filePath, string dataToWrite)
    {
        var dataBytes = Encoding.UTF8.GetBytes(dataToWrite);

        using (var stream = new MemoryStream(dataBytes))
        {
            var putRequest = new PutObjectRequest
            {
                BucketName = _bucketName,
                Key = filePath,
                InputStream = stream
            };

            await _s3Client.PutObjectAsync(putRequest);
        }
    }

    /// <summary>
    /// Lists keys under the prefix and, when an extension is given, keeps those ending with it, so
    /// ".log" keeps "x/a.log". Returns null when the response carries no object list.
    /// </summary>
    public async Task<List<string>?> GetFilesListAsync(string? path, string? extension = null)
    {
        var request = new ListObjectsV2Request
        {
            BucketName = _bucketName,
            Prefix = path
        };
        var response = await _s3Client.ListObjectsV2Async(request);
        return response.S3Objects
            ?.Where(x => extension is null || x.Key.EndsWith(extension))
            .Select(x => x.Key)
            .ToList();
    }

    /// <summary>
    /// TransferUtility writes the object to the local destination path.
    /// </summary>
    public async Task DownloadFileAsync(string filePath, string destinationFilePath)
    {
        using (var fileTransferUtility = new TransferUtility(_s3Client))
        {
            await fileTransferUtility.DownloadAsync(new TransferUtilityDownloadRequest
            {
                BucketName = _bucketName,
                Key = filePath,
                FilePath = destinationFilePath
            });
        }
    }

    /// <summary>
    /// Uploads the local file at tempStorage to the key destFile; TransferUtility chooses a single
    /// or a multipart upload from the file size.
    /// </summary>
    public async Task UploadFileToS3BySizeAsync(string tempStorage, string destFile)
    {
        using (var fileTransferUtility = new TransferUtility(_s3Client))
        {
            await fileTransferUtility.UploadAsync(tempStorage,
                _bucketName,
                destFile);
        }
    }
}
