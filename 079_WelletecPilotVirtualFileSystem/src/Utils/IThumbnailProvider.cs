using System;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.VirtualFileSystem.Utils
{
    /// <summary>
    /// Thumbnails are looked up by file id, with the file name passed alongside.
    /// </summary>
    public interface IThumbnailProvider
    {
        /// <summary>
        /// Получает миниатюру по указанному ID и имени файла
        /// </summary>
        /// <param name="fileId">ID файла</param>
        /// <param name="fileName">Имя файла</param>
        /// <returns>Документ, содержащий информацию о миниатюре</returns>
        IDocumentInfo GetThumbnail(Guid fileId, string fileName);
    }
}
