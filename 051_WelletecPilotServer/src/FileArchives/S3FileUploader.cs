using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Amazon.S3;
using Amazon.S3.Model;
using Welletec.Pilot.DataClasses;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.FileArchives
{
    // https://docs.aws.amazon.com/sdk-for-net/v4/developer-guide/s3-example-multipart-upload.html
    // https://www.nuget.org/packages/AWSSDK.S3#readme-body-tab [Examples]
    // https://github.com/aws/aws-sdk-net/blob/master/sdk/src/Services/S3/Custom/_bcl45+netstandard/FileTransferUtility.cs
    internal class S3FileUploader
    {
        private readonly AmazonS3Client _s3Client;
        private readonly string _bucketName;
        private readonly string _s3TempFolder;

        /// <summary>
        /// 5 MB = 5,242,880 bytes, the S3 minimum for every part except the last. Smaller pending
        /// data is held back until more arrives.
        /// </summary>
        private const int _gOLD_CHUNK_SIZE = 1024 * 1024 * 5; // S3 multipart 5MB

        /// <summary>
        /// One entry per file in progress. Storing the Task lets later calls for the same fileId
        /// await the same initiate request. The entry lives until completion or a failed initiation
        /// removes it.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Task<MultipartData>> _objectIdToMultipartRequest = new();

        public S3FileUploader(AmazonS3Client s3Client,
                            string bucketName,
                            string s3TempFolder)
        {
            _s3Client = s3Client;
            _bucketName = bucketName;
            _s3TempFolder = s3TempFolder;
        }

        /// <summary>
        /// tempFilePath holds all data received so far for fileId. Each call sends the bytes past
        /// UploadedBytes as one part, once at least 5 MB are pending or when isLast is set.
        /// Example: 5,242,880 sent and a 12,000,000-byte file gives a 6,757,120-byte part.
        /// </summary>
        public async Task UploadAccumulatedChunksToS3Async(Guid fileId, string tempFilePath, bool isLast)
        {
            // 1. compose temp file path and create upload task
            var s3TempPath = S3FileHelper.PathConvertToS3(Path.Combine(_s3TempFolder, fileId.ToString()));
            // The object key is the temp folder plus fileId, with separators converted.
            var multipart = await _objectIdToMultipartRequest.GetOrAdd(fileId,
                (_) => CreateMultipartAsync(fileId, s3TempPath));

            // 2. upload part to S3
            var currentFileSize = new FileInfo(tempFilePath).Length;
            var unloadBytes = currentFileSize - multipart.UploadedBytes;
            if (unloadBytes < _gOLD_CHUNK_SIZE && !isLast)
                return;

            using (var filestream = new FileStream(
                       tempFilePath,
                       FileMode.Open,
                       FileAccess.Read,
                       FileShare.Read))
            {
                // Starts at the first byte not yet sent.
                filestream.Seek(multipart.UploadedBytes, SeekOrigin.Begin); // get stream on position
                var buffer = new byte[unloadBytes];
                var bytesRead = await filestream.ReadAsync(buffer, 0, buffer.Length);

                await PutFileChunkToS3Async(buffer, bytesRead, multipart);
            }

            // 3. when all data was load then send Complete request
            if (isLast)
            {
                await CompleteFileUploadAsync(fileId);
            }
        }

        /// <summary>
        /// Part numbers start at 1 and grow by one per part, and PartETags keeps them in that order
        /// for Complete. Calls for one file must not overlap, since PartNumber and PartETags are
        /// not synchronised.
        /// </summary>
        private async Task PutFileChunkToS3Async(byte[] accumulatedPart, int bytesCount, MultipartData initiateTask)
        {
            await using (var partStream = new MemoryStream(accumulatedPart, 0, bytesCount))
            {
                var uploadResponse = await _s3Client.UploadPartAsync(new UploadPartRequest
                {
                    BucketName = _bucketName,
                    Key = initiateTask.KeyName,
                    UploadId = initiateTask.UploadId,
                    PartNumber = initiateTask.PartNumber,
                    PartSize = bytesCount,
                    InputStream = partStream
                });
                initiateTask.PartETags.Add(new PartETag(initiateTask.PartNumber, uploadResponse.ETag));
                initiateTask.PartNumber++;

                // Advanced only after S3 accepts the part, so a failed part is resent from the
                // same offset on the next call.
                Interlocked.Add(ref initiateTask.UploadedBytes, bytesCount);
            }
        }

        private async Task<MultipartData> CreateMultipartAsync(Guid id, string filePath)
        {
            try
            {
                var initiateRequest = new InitiateMultipartUploadRequest
                {
                    BucketName = _bucketName,
                    Key = filePath
                };
                var initResponse = await _s3Client.InitiateMultipartUploadAsync(initiateRequest);

                return new MultipartData
                {
                    UploadId = initResponse.UploadId,
                    KeyName = filePath
                };
            }
            catch
            {
                // Drops the faulted task, so the next call for this id initiates a new upload
                // instead of rethrowing the cached failure.
                _objectIdToMultipartRequest.TryRemove(id, out _);
                throw;
            }
        }

        /// <summary>
        /// Does nothing when no upload is registered for id. The entry is removed before Complete
        /// is sent, so a failed Complete leaves nothing behind.
        /// </summary>
        public async Task CompleteFileUploadAsync(Guid id)
        {
            if (_objectIdToMultipartRequest.TryRemove(id, out var requestTask))
            {
                var requestData = await requestTask;
                await _s3Client.CompleteMultipartUploadAsync(new CompleteMultipartUploadRequest
                {
                    UploadId = requestData.UploadId,
                    BucketName = _bucketName,
                    Key = requestData.KeyName,
                    PartETags = requestData.PartETags
                });
            }
        }
    }

    /// <summary>
    /// State of one multipart upload, shared by all parts of one file.
    /// </summary>
    internal class MultipartData
    {
        /// <summary>
        /// When you successfully complete a multipart upload request, you receive an upload ID from Amazon S3.
        /// This ID uniquely identifies the multipart upload and can be used to add more multipart copies,
        /// get a list of multipart uploads that are in progress, abort an in-progress multipart upload,
        /// or complete a multipart upload that is in progress.
        /// </summary>
        public string? UploadId { get; set; }

        /// <summary>
        /// KeyName is a path to the S3 file (without bucket prefix).
        /// </summary>
        public string? KeyName { get; set; }

        /// <summary>
        /// A part number uniquely identifies a part and also defines its position within the object being created.
        /// If you upload a new part using the same part number that was used with a previous part, the previously
        /// uploaded part is overwritten.
        /// </summary>
        public int PartNumber { get; set; } = 1;

        public List<PartETag> PartETags = [];
        /// <summary>
        /// A field, not a property, so Interlocked.Add can take it by ref.
        /// </summary>
        public long UploadedBytes;
    }
}
