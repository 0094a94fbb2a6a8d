/*
 * Stores archive files as objects in one S3 bucket under `RootFolder`. An upload arrives in chunks
 * written to a local temp file; after each chunk, `S3FileUploader` forwards the data to a temp
 * prefix in the bucket. `PutFileInArchiveAsync` then copies the temp object to its final key and
 * checks the size, and temp copies on both sides are always removed. Reads use object GETs, either
 * as a byte range or as a stream.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Amazon.S3;
using Amazon.S3.Model;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.FileArchives;
using log4net;
using S3ClientFactory = Welletec.Pilot.Server.FileArchives.S3ClientFactory;

namespace Welletec.Pilot.Server
{
    internal class FileArchiveS3 : IFileArchiveAsync
    {
        private const string FILE_STORAGE_ERROR = "File storage error. See the server log for details.";
        private static readonly ILog Logger = LogManager.GetLogger(typeof(FileArchiveS3));

        private readonly S3FileUploader _s3FileUploader;
        /// <summary>
        /// The S3 key prefix `&lt;RootFolder&gt;/temp`, where the uploader places partial uploads
        /// before they are copied to their final keys.
        /// </summary>
        private readonly string _s3TempFolder;
        public string RootFolder { get; }
        public Guid Id { get; }
        public string Url { get; }
        public string BucketName { get; }
        public AmazonS3Client S3Client { get; }
        public string TempFolder { get; }
        public S3FileHelper S3FileHelper { get; }

        public FileArchiveS3(string bucketName, string accessKeyId, string secretAccessKey,
            string url, string rootFolder, string tempFolder, bool isVirtualHostedStyle, string region, Guid id)
        {
            BucketName = bucketName;
            RootFolder = rootFolder;
            Id = id;
            Url = url;
            S3Client = S3ClientFactory.GetS3Client(url, accessKeyId, secretAccessKey, region, isVirtualHostedStyle);
            TempFolder = tempFolder;
            _s3TempFolder = S3FileHelper.PathConvertToS3(Path.Combine(rootFolder, "temp"));
            _s3FileUploader = new S3FileUploader(S3Client, BucketName, _s3TempFolder);
            S3FileHelper = new S3FileHelper(S3Client, bucketName);
        }

        /// <summary>
        /// Uses a metadata request only. A missing object counts as size 0, so a zero-length object
        /// is also reported as not found. A hit returns this archive's `Id`.
        /// </summary>
        public async Task<(bool found, Guid foundId)> ExistsAsync(Guid id)
        {
            var filePath = DirectoryHelper.GetFileArchivePathS3(id, RootFolder);
            var fileSize = await GetFileSizeAsync(filePath);
            var invalidFileExists = fileSize != 0;
            return (invalidFileExists, invalidFileExists ? Id : Guid.Empty);
        }

        public bool IsTemp(Guid id) => false;
        /// <summary>
        /// Only the overload that takes `isLast` is supported, because the uploader must know when
        /// the last chunk has arrived.
        /// </summary>
        public Task PutFileChunkAsync(Guid id, byte[] buffer, long pos)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// `OpenOrCreate` never truncates, so a chunk sent again at the same `pos` overwrites in
        /// place. For example, a first 4096-byte chunk at pos 0 leaves a 4096-byte file, and the
        /// next chunk goes at 4096.
        /// </summary>
        public async Task PutFileChunkAsync(Guid id, byte[] buffer, long pos, bool isLast)
        {
            var filePath = Path.Combine(TempFolder, id.ToString());

            using (var fs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
            {
                fs.Seek(pos, SeekOrigin.Begin);
                await fs.WriteAsync(buffer, 0, buffer.Length);
            }

            await _s3FileUploader.UploadAccumulatedChunksToS3Async(id, filePath, isLast);
        }

        /// <summary>
        /// The resume position is the length of the local temp file; a missing file, including one
        /// removed between the check and the read, means 0.
        /// </summary>
        public Task<long> GetFilePositionAsync(Guid id)
        {
            var tempFilePath = Path.Combine(TempFolder, id.ToString());
            try
            {
                if (!File.Exists(tempFilePath))
                    return Task.FromResult(0L);
                var fileInfo = new FileInfo(tempFilePath);
                return Task.FromResult(fileInfo.Length);
            }
            catch (FileNotFoundException)
            {
                return Task.FromResult(0L);
            }
        }

        /// <summary>
        /// Any failure is logged with details and rethrown as a generic `PilotException`. The
        /// `finally` block removes the local temp file and the temp object whether or not the copy
        /// succeeded, so a failed upload must start again from position 0.
        /// </summary>
        public async Task<Guid> PutFileInArchiveAsync(DFileBody fileBody)
        {
            var tempFilename = Path.Combine(TempFolder, fileBody.Id.ToString());
            var destinationFilename = DirectoryHelper.GetFileArchivePathS3(fileBody.Id, RootFolder);
            var s3TempFile = S3FileHelper.PathConvertToS3(Path.Combine(_s3TempFolder, fileBody.Id.ToString()));

            try
            {
                var copyRequest = new CopyObjectRequest
                {
                    SourceBucket = BucketName,
                    SourceKey = s3TempFile,
                    DestinationBucket = BucketName,
                    DestinationKey = destinationFilename
                };

                await S3Client.CopyObjectAsync(copyRequest);

                var destinationFileSize = await GetFileSizeAsync(destinationFilename);
                CheckFile(destinationFileSize, fileBody);
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to put file {fileBody.Id} into the S3 file archive {Id}.", ex);
                throw new PilotException(FILE_STORAGE_ERROR);
            }
            finally
            {
                File.Delete(tempFilename);
                await S3Client.DeleteObjectAsync(BucketName, s3TempFile);
            }

            return Id;
        }

        /// <summary>
        /// `ByteRange` is inclusive at both ends, hence `pos + count - 1`: pos 100 and count 50
        /// fetch bytes 100–149. Near the end of the object, S3 returns fewer bytes, so the array
        /// can be shorter than `count`. The whole range is buffered in memory.
        /// </summary>
        public async Task<byte[]> GetFileChunkAsync(Guid id, long pos, int count, IFileAccess fileAccess)
        {
            var filePathS3 = DirectoryHelper.GetFileArchivePathS3(id, RootFolder);

            var response = await S3Client.GetObjectAsync(new GetObjectRequest
            {
                BucketName = BucketName,
                Key = filePathS3,
                ByteRange = new ByteRange(pos, pos + count - 1)
            });

            using (var memoryStream = new MemoryStream())
            {
                await response.ResponseStream.CopyToAsync(memoryStream);
                return memoryStream.ToArray();
            }
        }

        public async Task DeleteFileFromArchiveAsync(Guid id)
        {
            var fileKey = DirectoryHelper.GetFileArchivePathS3(id, RootFolder);
            await S3Client.DeleteObjectAsync(BucketName, fileKey);
        }

        /// <summary>
        /// The caller receives the live response stream and must dispose it.
        /// </summary>
        public async Task<Stream> OpenReadAsync(Guid id, IFileAccess fileAccess)
        {
            var filePathS3 = DirectoryHelper.GetFileArchivePathS3(id, RootFolder);
            var response = await S3Client.GetObjectAsync(BucketName, filePathS3);
            return await Task.FromResult(response.ResponseStream);
        }

        protected async Task<long> GetFileSizeAsync(string filePath)
        {
            try
            {
                var response = await S3Client.GetObjectMetadataAsync(BucketName, filePath);
                return response.ContentLength;
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                return 0;
            }
        }
        /// <summary>
        /// Only the byte count is compared with the declared `DFileBody.Size`; a mismatch makes
        /// `PutFileInArchiveAsync` fail.
        /// </summary>
        private void CheckFile(long fileSize, DFileBody body)
        {
            if (fileSize != body.Size)
            {
                throw new PilotServerException("The final file is not equal to the source file");
            }
        }

        public void Dispose()
        {
            S3Client.Dispose();
        }
    }
}
