/*
 * Builds file records for the import and uploads file bodies to the server. A file's MD5 comes
 * either from an existing file report or from extracting the file through the host application to
 * a temp path; the total file count is taken the same way, once, at construction. Uploads send the
 * content in chunks and then register the body in the archive. Annotation documents are buffered
 * in memory to compute their hash and size.
 */
using Welletec.AppPlugin;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Converter.Files;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;
using System;
using System.IO;

namespace Welletec.Pilot.Converter
{
    internal class FilesExporter
    {
        private readonly IAppProvider _appProvider;
        private readonly IImportApi _importApi;
        private readonly IFileReportLogger _fileReport;
        private readonly ILog _errorLogger = LogManager.GetLogger("ErrorLogger");

        /// <summary>
        /// fileReport is not checked here, yet GetFilesCount uses it during construction, so it
        /// must be non-null.
        /// </summary>
        public FilesExporter(IAppProvider appProvider, IImportApi importApi, IFileReportLogger fileReport)
        {
            if (appProvider == null)
            {
                throw new ArgumentNullException(nameof(appProvider));
            }

            if (importApi == null)
            {
                throw new ArgumentNullException(nameof(importApi));
            }

            _appProvider = appProvider;
            _importApi = importApi;
            _fileReport = fileReport;
            FilesCount = GetFilesCount();
        }

        public int FilesCount { get; }

        /// <summary>
        /// Returns null only when extraction produced no file. Size comes from the size argument,
        /// not from the extracted file, and Accessed is set to the creation time.
        /// </summary>
        public DFile GetDFile(
            int versionId,
            int fileId,
            string fileName,
            string localFileName,
            int size,
            int crc,
            DateTime created,
            DateTime modified,
            out string tempFilename)
        {
            Md5 md5;
            // With a report present, no file is extracted, tempFilename is null and the MD5 comes
            // from the report by file id.
            if (_fileReport.IsReportExists())
            {
                md5 = _fileReport.GetMd5(fileId);
                tempFilename = null;
            }
            else
            {
                // GetTempFilename returns the same path on every call, so every extraction targets
                // one file.
                tempFilename = GetTempFilename();
                _appProvider.AppMain.Loodsman_ExtractFile(0, string.Empty, string.Empty, string.Empty, versionId, fileName, localFileName, size, crc, created, modified, tempFilename);
                
                if (!File.Exists(tempFilename))
                {
                    _errorLogger.Info("tempFilename is null: " + tempFilename);
                    return null;
                }

                _errorLogger.Info($"File size (Mb) = {new System.IO.FileInfo(tempFilename).Length / 1024 / 1024}");
                md5 = FileHelper.ComputeMd5(tempFilename);
                _errorLogger.Info("File exists, MD5 = " + md5.ToOldMd5String());
            }
            
            var body = new DFileBody
            {
                Id = Guid.NewGuid(),
                Md5 = md5,
                Size = size,
                Created = created.ToUniversalTime(),
                Modified = modified.ToUniversalTime(),
                Accessed = created.ToUniversalTime()
            };
            return new DFile { Name = fileName, Body = body };
        }

        public DFile GetUpdatedDFile(DFile file, string filename)
        {
            // MD5 and size are taken from the file on disk; the other fields come from the clone.
            var result = file.Clone();
            _errorLogger.Info($"There is file. filePath = {filename}. {File.Exists(filename)}.");
            result.Body.Md5 = FileHelper.ComputeMd5(filename);
            result.Body.Size = new System.IO.FileInfo(filename).Length;

            return result;
        }

        public void UploadFileToServer(DFileBody body, string filename)
        {
            using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                UploadFileToServer(body, fileStream);
            }
        }

        public void UploadFileToServer(DFileBody fileBody, Stream stream)
        {
            // Content is uploaded before PutFileInArchive registers the body under the same id.
            UploadFileChunk(fileBody.Id, stream);
            _importApi.PutFileInArchive(fileBody);
        }

        public DFile GetAnnotationDFile(IDocumentInfo document)
        {
            // All three timestamps must be set; DateTime.MinValue counts as missing and throws
            // before the stream is read.
            if (document.LastWriteTimeUtc == DateTime.MinValue)
            {
                throw new ArgumentOutOfRangeException();
            }
            if (document.CreationTimeUtc == DateTime.MinValue)
            {
                throw new ArgumentOutOfRangeException();
            }
            if (document.LastAccessTimeUtc == DateTime.MinValue)
            {
                throw new ArgumentOutOfRangeException();
            }

            using (var memoryStream = CreateMemoryStream(document.GetStream()))
            {
                var fileId = Guid.NewGuid();
                memoryStream.Position = 0;
                var md5 = FileHelper.ComputeMd5(memoryStream);
                var fileBody = new DFileBody
                {
                    Id = fileId,
                    Size = memoryStream.Length,
                    Md5 = md5,
                    Modified = document.LastWriteTimeUtc.ToUniversalTime(),
                    Created = document.CreationTimeUtc.ToUniversalTime(),
                    Accessed = document.LastAccessTimeUtc.ToUniversalTime()
                };
                return new DFile { Name = document.Name, Body = fileBody };
            }
        }

        /// <summary>
        /// Without a report, asks the host for all files sized 0 to int.MaxValue matching *.* and
        /// uses the record count.
        /// </summary>
        private int GetFilesCount()
        {
            if (_fileReport.IsReportExists())
            {
                return _fileReport.FilesCount;
            }
            var findResult = _appProvider.AppMain.FindObjectsInContext2(0, string.Empty, "<FIND>" + "<FilterStep id=\"1\" stepname=\"Фильтр1\">" +
                "<FileList FileSize1=\"0\" SizeUnit1=\"0\" FileSize2=\"2147483647\" SizeUnit2=\"0\"><FileMask name=\"*.*\"/>" + "</FileList>" + "<ResultStep id=\"2\" stepname=\"Результат1\" AllResult=\"union\"/>" + "</FilterStep>" + "</FIND>", 0);

            return findResult.RecordCount;
        }

        private string GetTempFilename()
        {
            var appDataCache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Welletec\Temp");
            return Path.Combine(appDataCache, "file");
        }

        private void UploadFileChunk(Guid id, Stream stream)
        {
            // An empty stream still gets one zero-length chunk at offset 0.
            if (stream.Length == 0)
            {
                _importApi.UploadFileChunk(id, new byte[0], 0);
                return;
            }

            // Sends 1 MiB chunks at rising offsets. A 2.5 MiB stream goes as 1048576 bytes at
            // offset 0, 1048576 bytes at offset 1048576, and a trimmed last chunk of 524288 bytes
            // at offset 2097152.
            var size = 1024 * 1024;
            var buffer = new byte[size];
            long offset = 0;
            stream.Seek(offset, SeekOrigin.Begin);
            while (offset < stream.Length)
            {
                var readCount = stream.Read(buffer, 0, size);
                _importApi.UploadFileChunk(id, TrimBuffer(buffer, readCount), offset);
                offset += readCount;
            }
        }

        /// <summary>
        /// A full read returns the shared buffer itself; only a short final read is copied to an
        /// array of exact length.
        /// </summary>
        private byte[] TrimBuffer(byte[] buffer, int size)
        {
            if (size >= buffer.Length)
            {
                return buffer;
            }

            var trimedBuffer = new byte[size];
            Array.Copy(buffer, trimedBuffer, size);
            return trimedBuffer;
        }

        /// <summary>
        /// Copies the whole source into a new memory stream and rewinds both, so the source can be
        /// read again afterwards.
        /// </summary>
        private static MemoryStream CreateMemoryStream(Stream source)
        {
            source.Position = 0;
            var result = new MemoryStream((int)source.Length);
            source.CopyTo(result);
            result.Position = 0;
            source.Position = 0;
            return result;
        }
    }
}
