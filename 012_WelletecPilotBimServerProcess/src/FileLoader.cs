/*
 * Downloads a server file to a local path in pieces of up to 1 MiB, replacing any existing file at
 * that path, and returns a file info for the path.
 */
using System.IO;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.BimServer.Process
{
    // Загрузчик файла с сервера Pilot.
    internal class FileLoader : IFileLoader
    {
        private readonly IFileArchiveApi _fileArchiveApi;
        public FileLoader(IFileArchiveApi fileArchiveApi)
        {
            _fileArchiveApi = fileArchiveApi;
        }

        public IFileInfo Download(INFile inFile, string path)
        {
            return DownloadFileBase(inFile, path);
        }

        /// <summary>
        /// 1,048,576 bytes per chunk request.
        /// </summary>
        static int CHUNK_SIZE = 1024 * 1024;

        // Скачивание файла с сервера Pilot.
        private IFileInfo DownloadFileBase(INFile inFile, string filePath)
        {
            // Deleting first matters because File.OpenWrite does not truncate, so bytes from a
            // longer old file would otherwise remain at the end.
            if (File.Exists(filePath))
                File.Delete(filePath);

            // Загрузка файла через IFileArchive.
            using (var binWriter = new BinaryWriter(File.OpenWrite(filePath)))
            {
                // The start position is fetched once; each chunk's offset is that position plus
                // the bytes already written.
                long position = _fileArchiveApi.GetFilePosition(inFile.Id);
                var index = inFile.Size;
                while (index > 0)
                {
                    // For a 2.5 MiB file, the chunks are 1 MiB, 1 MiB and 0.5 MiB at offsets +0,
                    // +1 MiB and +2 MiB; a zero-size file makes no requests and leaves an empty
                    // file.
                    int chunkSize = index > CHUNK_SIZE ? CHUNK_SIZE : (int)index;
                    var chunkBytes = _fileArchiveApi.GetFileChunk(inFile.Id, position + inFile.Size - index, chunkSize);
                    binWriter.Write(chunkBytes);

                    index -= chunkSize;
                }
                binWriter.Close();
            }

            return new FileInfoImpl(filePath);
        }
    }
}
