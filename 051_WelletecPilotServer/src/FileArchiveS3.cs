/*
 * Stores archive files as objects in an S3 bucket, under keys built from the root folder and the
 * file id. Uploads arrive as chunks written into a local temp file, which the uploader moves into
 * an S3 staging prefix under root/temp. On completion the staged object is copied to its final
 * key, its size is checked against the file descriptor, and both temp copies are removed. Reads
 * use ranged or full GetObject requests. The helper and the uploader share the one S3 client that
 * Dispose releases.
 */
using Welletec.Pilot.Server.Core;
using System;
using System.Threading.Tasks;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Util;
using Welletec.Pilot.DataClasses;
using System.IO;
using System.Net;
using Amazon.Runtime;
using Welletec.Pilot.Core;
using Welletec.Pilot.Common;
using PilotException = Welletec.Pilot.Common.PilotException;
using log4net;

namespace Welletec.Pilot.Server
{
    class FileArchiveS3 : IFileArchiveAsync, IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(FileArchiveS3));
        private const string FILE_STORAGE_ERROR = "File storage error. See the server log for details.";
        public string RootFolder { get; }
        public Guid Id { get; }
        public string Url { get; }
        public string BucketName { get; }
        public AmazonS3Client S3Client { get; }
        public string TempFolder { get; }
        public FileArchives.S3FileHelper S3FileHelper { get; }

        private readonly FileArchives.S3FileUploader _s3FileUploader;
        private readonly string _s3TempFolder;

        public FileArchiveS3(string bucketName, string accessKeyId, string secretAccessKey, string url, string rootFolder,
            string tempFolder, bool isVirtualHostedStyle, string region, Guid id)
        {
            BucketName = bucketName;
            RootFolder = rootFolder;
            Id = id;
            Url = url;
            S3Client = FileArchives.S3ClientFactory.GetS3Client(url, accessKeyId, secretAccessKey, region, isVirtualHostedStyle);
            TempFolder = tempFolder;
            // The S3 staging prefix is rootFolder/temp in S3 path form. The uploader stages chunks
            // there and PutFileInArchiveAsync later copies from it.
            _s3TempFolder = FileArchives.S3FileHelper.PathConvertToS3(Path.Combine(rootFolder, "temp"));
            _s3FileUploader = new FileArchives.S3FileUploader(S3Client, BucketName, _s3TempFolder);
            S3FileHelper = new FileArchives.S3FileHelper(S3Client, bucketName);
        }
        
        public async Task<(bool, Guid)> ExistsAsync(Guid id)
        {
            var filePath = DirectoryHelper.GetFileArchivePathS3(id, RootFolder);
            // Existence is inferred from the object size, so a missing object (size 0) and a
            // zero-length object are both reported as absent.
            var isExist = await GetFileSizeAsync(filePath) != 0;
            return (isExist, isExist ? Id : Guid.Empty);
        }

        public bool IsTemp(Guid id)
        {
            return false;
        }
        /// <summary>
        /// Uploads need the isLast flag so the uploader knows when to finish, so the overload
        /// without it is not supported.
        /// </summary>
        public Task PutFileChunkAsync(Guid id, byte[] buffer, long pos)
        {
            throw new NotSupportedException();
        }

        public async Task PutFileChunkAsync(Guid id, byte[] buffer, long pos, bool isLast)
        {
            var filePath = Path.Combine(TempFolder, id.ToString());
            // OpenOrCreate with a seek lets chunks be written at any offset, and a repeated chunk
            // overwrites the same bytes. FileShare.Read lets others read the temp file while it is
            // written.
            using (var fs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
            {
                fs.Seek(pos, SeekOrigin.Begin);
                await fs.WriteAsync(buffer, 0, buffer.Length);
            }
            // The temp file path is passed on together with isLast, so the uploader can push what
            // has built up to the S3 staging prefix.
            await _s3FileUploader.UploadAccumulatedChunksToS3Async(id, filePath, isLast);
        }

        /// <summary>
        /// The length of the local temp file is the offset at which a resumed upload continues. For
        /// example, after three 1 MiB chunks it returns 3145728, and 0 when no temp file exists.
        /// </summary>
        public Task<long> GetFilePositionAsync(Guid id)
        {
            var filename = Path.Combine(TempFolder, id.ToString());
            try
            {
                if (!File.Exists(filename))
                    return Task.FromResult(0L);
                var finfo = new FileInfo(filename);
                return Task.FromResult(finfo.Length);
            }
            catch (FileNotFoundException)
            {
                return Task.FromResult(0L);
            }
        }

        /// <summary>
        /// Копирует временный файл в облачную вольюм
        /// </summary>
        /// <param name="fileBody">Дескриптор файла</param>
        /// <returns>Идентификатор облачной вольюмы</returns>
        public async Task<Guid> PutFileInArchiveAsync(DFileBody fileBody)
        {
            var tempFilename = Path.Combine(TempFolder, fileBody.Id.ToString());
            var destinationFilename = DirectoryHelper.GetFileArchivePathS3(fileBody.Id, RootFolder);
            var s3TempFile = FileArchives.S3FileHelper.PathConvertToS3(Path.Combine(_s3TempFolder, fileBody.Id.ToString()));
            try
            {
                try
                {
                    // копируем готовый файл из папки tmp в основную папку хранилища.
                    var copyRequest = new CopyObjectRequest
                    {
                        SourceBucket = BucketName,
                        SourceKey = s3TempFile,
                        DestinationBucket = BucketName,
                        DestinationKey = destinationFilename
                    };
                    // This is a server-side copy inside the same bucket, so the file data is not
                    // sent through this process again.
                    await S3Client.CopyObjectAsync(copyRequest);
                    var finalFileSize = await GetFileSizeAsync(destinationFilename);
                    // A size mismatch throws inside the try and becomes the same generic storage
                    // error as an S3 failure, with the details logged.
                    CheckFile(finalFileSize, fileBody);
                }
                catch (Exception ex)
                {
                    Logger.Error($"Failed to put file {fileBody.Id} into the S3 file archive {Id}.", ex);
                    throw new PilotException(FILE_STORAGE_ERROR);
                }
            }
            finally
            {
                // Cleanup runs on success and failure alike, so a failed upload must restart from
                // position 0.
                File.Delete(tempFilename);
                await S3Client.DeleteObjectAsync(BucketName, s3TempFile);
            }

            return Id;
        }

        /// <summary>
        /// Получение блока файла из архива
        /// </summary>
        /// <param name="id">Идентификатор файла</param>
        /// <param name="pos">Начальная позиция</param>
        /// <param name="count">Размер блока</param>
        /// <param name="fileAccess">Управляющая функция</param>
        public async Task<byte[]> GetFileChunkAsync(Guid id, long pos, int count, IFileAccess fileAccess)
        {
            var filePath = DirectoryHelper.GetFileArchivePathS3(id, RootFolder);
            var getObjectRequest = new GetObjectRequest
            {
                BucketName = BucketName,
                Key = filePath,
                ByteRange = new ByteRange(pos, pos + count - 1)
            };
            var response = await S3Client.GetObjectAsync(getObjectRequest);
            using var memoryStream = new MemoryStream();
            // The whole ranged response is buffered into memory before it is returned as an array.
            await response.ResponseStream.CopyToAsync(memoryStream);
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Удаление файла из архива
        /// </summary>
        /// <param name="id">Идентификатор файла</param>
        public async Task DeleteFileFromArchiveAsync(Guid id)
        {
            var filePath = DirectoryHelper.GetFileArchivePathS3(id, RootFolder);
            await S3Client.DeleteObjectAsync(BucketName, filePath);
        }

        /// <summary>
        /// Открытие файла только на чтение (семантика файлового потока)
        /// </summary>
        /// <param name="id">Идентификатор файла</param>
        /// <param name="fileAccess">Параметры открытия</param>
        /// <returns>Файловый поток</returns>
        public async Task<Stream> OpenReadAsync(Guid id, IFileAccess fileAccess)
        {
            var destinationFilename = DirectoryHelper.GetFileArchivePathS3(id, RootFolder);
            var response = await S3Client.GetObjectAsync(BucketName, destinationFilename);
            // The response stream is handed to the caller, who must dispose it to release the S3
            // connection.
            return await Task.FromResult(response.ResponseStream);
        }

        protected async Task<long> GetFileSizeAsync(string filePath)
        {
            try
            {
                var metadataRequest = await S3Client.GetObjectMetadataAsync(BucketName, filePath);
                return metadataRequest.ContentLength;
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                // Handle not found exception
                return 0;
            }
        }
        private void CheckFile(long fileSize, DFileBody body)
        {
            if (fileSize != body.Size)
                throw new PilotServerException("The final file is not equal to the source file");
        }

        public void Dispose()
        {
            // The client is shared with S3FileHelper and the uploader, so neither can be used
            // after disposal.
            S3Client.Dispose();
        }
    }
}
