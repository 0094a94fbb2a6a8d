/*
 * Copies one file between two S3 archives that share a URL, using a copy request so the data is
 * not downloaded here. The static existence check is shared with S3ToDifferentS3Strategy. It
 * reports false when the destination lacks the object and true when it holds identical content. It
 * throws FileConflictException when the content differs.
 */
using System.Threading.Tasks;
using Amazon.S3.Model;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Core;
using FileHelper = Welletec.Pilot.Common.Utils.FileHelper;
using Welletec.Pilot.Server.FileArchiveChecker.Exceptions;
using System.IO;

namespace Welletec.Pilot.Server.FileArchiveChecker.FileArchiveCopyStrategy;

internal class S3ToS3Strategy : IArchiveCopyStrategy
{
    public bool CanHandle(IFileArchiveAsync from, IFileArchiveAsync to)
    {
        // Equal URLs separate this case from S3ToDifferentS3Strategy, which takes the same type
        // pair with differing URLs, so only one of the two claims any pair.
        return from is FileArchiveS3Writable from1 && to is FileArchiveS3Writable to1 && from1.Url == to1.Url;
    }

    public async Task CopyAsync(System.Guid fileId, IFileArchiveAsync from, IFileArchiveAsync to)
    {
        var faFrom = (FileArchiveS3Writable)from;
        var faTo = (FileArchiveS3Writable)to;

        var sourceFile = DirectoryHelper.GetFileArchivePathS3(fileId, faFrom.RootFolder);
        var destFile = DirectoryHelper.GetFileArchivePathS3(fileId, faTo.RootFolder);

        if (await IsFileAlreadyExistAsync(faFrom, faTo, sourceFile, destFile, fileId))
            return;

        // Buckets and keys come from the two archives; the request is sent through the source
        // archive's client.
        var request = new CopyObjectRequest
        {
            SourceBucket = faFrom.BucketName,
            DestinationBucket = faTo.BucketName,
            SourceKey = sourceFile,
            DestinationKey = destFile
        };

        await faFrom.S3Client.CopyObjectAsync(request);
    }

    public static async Task<bool> IsFileAlreadyExistAsync(FileArchiveS3Writable faFrom, FileArchiveS3Writable faTo,
        string sourceFile, string destFile, System.Guid fileId)
    {
        // Проверяем, существует ли файл в целевом хранилище
        bool isFileExistInDest = await faTo.S3FileHelper.IsFileExistAsync(destFile).ConfigureAwait(false);

        // The comparison downloads both objects in full, so its cost grows with file size; it runs
        // only when the destination object exists.
        if (isFileExistInDest)
        {
            string tempStorageTo = null;
            // The source copy's name adds ".from" to the file id, so it cannot overwrite the
            // destination copy when both archives use the same temp folder.
            string tempStorageFrom = null;
            bool isFilesAreEqual;

            try
            {
                // Скачиваем файл из целевого хранилища
                tempStorageTo = Path.Combine(faTo.TempFolder, fileId.ToString());
                await faTo.S3FileHelper.DownloadFileAsync(destFile, tempStorageTo);

                // Скачиваем файл из исходного хранилища
                tempStorageFrom = Path.Combine(faFrom.TempFolder, fileId.ToString() + ".from");
                await faFrom.S3FileHelper.DownloadFileAsync(sourceFile, tempStorageFrom);

                // Сравниваем MD5 хеши файлов
                isFilesAreEqual = FileHelper.ComputeMd5(tempStorageTo).Equals(FileHelper.ComputeMd5(tempStorageFrom));
            }
            finally
            {
                // Удаляем временные файлы, даже если произошла ошибка
                if (!string.IsNullOrWhiteSpace(tempStorageTo) && File.Exists(tempStorageTo))
                    File.Delete(tempStorageTo);

                if (!string.IsNullOrWhiteSpace(tempStorageFrom) && File.Exists(tempStorageFrom))
                    File.Delete(tempStorageFrom);
            }

            // Если файлы одинаковые, возвращаем true, иначе выбрасываем исключение
            if (isFilesAreEqual)
                return true;

            // Different content is never overwritten; the conflict has to be resolved by hand.
            throw new FileConflictException(
                $"The different file with the same name {destFile} already exist on disk. Please delete it manually.");
        }

        return false;
    }
}
