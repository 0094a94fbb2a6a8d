/*
 * Builds thumbnails for Pilot files by resolving a file id to an absolute path, extracting a large
 * thumbnail into memory and wrapping it as a document. Both methods return null on any failure,
 * including a missing file.
 */
using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Security;

using Welletec.Pilot.DataModifier;
using Welletec.Pilot.VirtualFileSystem.Utils;

using Welletec.Pilot.VisualElements.Tools;

#pragma warning disable 1591

namespace Welletec.Pilot.VirtualFileSystem.Pfm
{
    class ThumbnailProvider : IThumbnailProvider
    {
        private readonly IPilotStorageInfo _storageInfo;

        public ThumbnailProvider(IPilotStorageInfo storageInfo)
        {
            _storageInfo = storageInfo;
        }

        /// <summary>
        /// With this attribute the catch below can also handle corrupted-state exceptions raised
        /// during extraction on .NET Framework.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public IDocumentInfo GetThumbnail(Guid fileId, string extension)
        {
            try
            {
                // For example, an id with extension ".pdf" becomes "<id>.pdf", which is then
                // placed under the "@.getfilebyid.@" folder before conversion.
                var bucketPath = Path.ChangeExtension(fileId.ToString(), extension);
                var path = PathConverter.GetAbsolutePath(Path.Combine("@.getfilebyid.@", bucketPath), _storageInfo);
                return GetThumbnail(path);
            }
            catch
            {
                return null;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public static IDocumentInfo GetThumbnail(string filePath)
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    return null;
                }

                // The stream is not disposed here. The lambda below returns this same instance
                // each time it is called.
                var thumbnailStream = new MemoryStream();
                ThumbnailGenerator.ExtractLargeThumbnail(filePath, thumbnailStream);

                // Every timestamp is set to the moment of creation, not to the source file's
                // times.
                return new DocumentInfo(Path.GetFileName(filePath) + "PilotThumbnail", () => thumbnailStream, DateTime.UtcNow, DateTime.UtcNow, DateTime.UtcNow);
            }
            catch
            {
                return null;
            }
        }
    }
}
