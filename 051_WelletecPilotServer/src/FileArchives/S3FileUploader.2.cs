/*
 * Uploads a file that grows over time as an S3 multipart upload, one part per call once enough new
 * bytes are ready. Each file id maps to one upload task, created on first use and removed when the
 * upload completes or fails to start. Calls for the same file are serialized by the upload's
 * semaphore. Each call reads the temp file from the byte offset reached so far, so callers must
 * only append to it and must pass isLast on the final call to finish the upload.
 */
using Amazon.S3;
using Amazon.S3.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.FileArchives
{
    class S3FileUploader
    {
        private readonly AmazonS3Client _s3Client;
        private readonly string _bucketName;
        private readonly string _s3TempFolder;

        /// <summary>
        /// Stores the task, not the result, so concurrent first calls for a file await the same
        /// initiation.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Task<MultipartData>> _objectIdToMultipartRequest =
            new ConcurrentDictionary<Guid, Task<MultipartData>>();

        /// <summary>
        /// S3 rejects multipart parts under 5 MB except the last one, so smaller increments wait
        /// for more data.
        /// </summary>
        private const int GOLD_CHUNK_SIZE = 1024 * 1024 * 5; //5MB

        public S3FileUploader(AmazonS3Client s3Client,
            string bucketName,
            string s3TempFolder)
        {
            _s3Client = s3Client;
            _bucketName = bucketName;
            _s3TempFolder = s3TempFolder;
        }

        /// <summary>
        /// Uploads everything in the temp file past UploadedBytes as one part. For example, with a
        /// 12 MB file and 5 MB already sent, a 7 MB part goes up. With only 3 MB new and isLast
        /// false, the call returns without uploading.
        /// </summary>
        public async Task UploadAccumulatedChunksToS3Async(Guid fileId, string tempFilePath, bool isLast)
        {
            var s3TempPath = S3FileHelper.PathConvertToS3(Path.Combine(_s3TempFolder, fileId.ToString()));

            var multipart = await _objectIdToMultipartRequest.GetOrAdd(fileId, _ => CreateMultipartAsync(fileId, s3TempPath));

            // A semaphore is used because the work inside awaits, which a lock statement cannot
            // contain.
            await multipart.UploadLock.WaitAsync();
            try
            {
                var currentPartSize = new FileInfo(tempFilePath).Length - multipart.UploadedBytes;

                if (currentPartSize < GOLD_CHUNK_SIZE && !isLast)
                    return;

                using (var filestream = new FileStream(tempFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    filestream.Seek(multipart.UploadedBytes, SeekOrigin.Begin);
                    byte[] buffer = new byte[currentPartSize];
                    // The part is sent with the number of bytes actually read, which can be fewer
                    // than the buffer size.
                    var count = await filestream.ReadAsync(buffer, 0, buffer.Length);
                    await PutFileChunkToS3Async(buffer, count, multipart);
                }
                // Completion runs while this file's semaphore is still held, so no other part for
                // the file can be sent in between.
                if (isLast)
                    await CompleteFileUploadAsync(fileId);
            }
            finally
            {
                multipart.UploadLock.Release();
            }
        }


        /// <summary>
        /// Sends one part and records its ETag under the current part number before advancing it.
        /// Completion needs this ordered ETag list.
        /// </summary>
        private async Task PutFileChunkToS3Async(byte[] accumulatedPart, int bytesCount, MultipartData initiateTask)
        {
            using var partStream = new MemoryStream(accumulatedPart, 0, bytesCount);
            var uploadResponse = await _s3Client.UploadPartAsync(
                new UploadPartRequest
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

            Interlocked.Add(ref initiateTask.UploadedBytes, bytesCount);

        }

        /// <summary>
        /// If initiation fails, the entry is removed so a later call for the same file can try
        /// again instead of awaiting the failed task.
        /// </summary>
        private async Task<MultipartData> CreateMultipartAsync(Guid id, string filePath)
        {
            try
            {
                var initiateRequest = new InitiateMultipartUploadRequest
                {
                    BucketName = _bucketName,
                    Key = filePath
                };

                var temp = await _s3Client.InitiateMultipartUploadAsync(initiateRequest);

                return new MultipartData
                {
                    UploadId = temp.UploadId,
                    KeyName = filePath,
                };
            }
            catch (Exception)
            {
                _objectIdToMultipartRequest.TryRemove(id, out _);
                throw;
            }
        }

        /// <summary>
        /// Removing the entry first means a later call for the same id starts a new upload. An
        /// unknown id does nothing.
        /// </summary>
        public async Task CompleteFileUploadAsync(Guid id)
        {
            if (_objectIdToMultipartRequest.TryRemove(id, out var initiateTask))
            {
                var multipart = await initiateTask;

                var completeRequest = new CompleteMultipartUploadRequest
                {
                    UploadId = multipart.UploadId,
                    BucketName = _bucketName,
                    Key = multipart.KeyName,
                    PartETags = multipart.PartETags
                };

                await _s3Client.CompleteMultipartUploadAsync(completeRequest);
            }
        }
    }

    /// <summary>
    /// Per-upload state shared by successive calls for one file and guarded by UploadLock.
    /// </summary>
    class MultipartData
    {
        public string UploadId { get; set; }
        public string KeyName { get; set; }
        /// <summary>
        /// S3 part numbers start at 1.
        /// </summary>
        public int PartNumber { get; set; } = 1;
        public List<PartETag> PartETags = new List<PartETag>();
        /// <summary>
        /// A field rather than a property so it can be passed by ref to Interlocked.Add.
        /// </summary>
        public long UploadedBytes;
        public SemaphoreSlim UploadLock { get; } = new SemaphoreSlim(1, 1);
    }
}
