/*
 * Extracts the large thumbnail of a file on disk into memory through ThumbnailGenerator and wraps
 * it as a document info named after the file, returning null when the file is missing or
 * extraction fails.
 */
using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Security;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Core;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem
{
    class ThumbnailHelper
    {
        /// <summary>
        /// Получить миниатюрку файла. В качестве имени миниатюры используется имя файла + "PilotThumbnail".
        /// </summary>
        /// <param name="filePath">Путь до файла.</param>
        /// <returns>Миниатюра для файла.</returns>
        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        public static IDocumentInfo GetThumbnail(string filePath)
        {
            // HandleProcessCorruptedStateExceptions lets the catch-all below also receive
            // corrupted-state exceptions such as access violations, so any extraction failure
            // returns null.
            try
            {
                if (!File.Exists(filePath))
                    return null;
                var thumbnailStream = new MemoryStream();
                ThumbnailGenerator.ExtractLargeThumbnail(filePath, thumbnailStream);
                // Every call of the stream delegate returns the same MemoryStream instance, and
                // all three timestamps are the current UTC time, not the file's.
                var documentInfo = new DocumentInfo(
                        Path.GetFileName(filePath) + "PilotThumbnail",
                        () => thumbnailStream,
                        DateTime.UtcNow,
                        DateTime.UtcNow,
                        DateTime.UtcNow);
                return documentInfo;
            }
            catch
            {
                return null;
            }
        }
    }
}
