using System.Collections.Generic;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    /// <summary>
    /// Хранилище для временных файлов
    /// </summary>
    public interface ITempFileStorage
    {
        /// <summary>
        /// Создает временный файл
        /// </summary>
        TempFile Create(string name, IFolderItem parent);
        
        /// <summary>
        /// Удаляет временный файл
        /// </summary>
        /// <param name="tempFile">Файл, подлежащий удалению</param>
        /// <param name="parent">Родительская папка временного файла</param>
        void Delete(TempFile tempFile, IFolderItem parent);

        /// <summary>
        /// Перечисляет имеющиеся временные файлы
        /// </summary>
        IEnumerable<TempFile> GetTempFiles(IFolderItem parent);

        /// <summary>
        /// Returns the file's new local path.
        /// </summary>
        string Move(TempFile tempFile, string newTitle, IFolderItem oldParent, IFolderItem newParent);

        /// <summary>
        /// Returns the file's new local path after the rename.
        /// </summary>
        string Rename(TempFile tempFile, string newTitle);

        /// <summary>
        /// Hidden state is kept by the storage, not by the temp file itself.
        /// </summary>
        bool GetIsHidden(TempFile tempFile);

        void SetIsHidden(TempFile tempFile, bool isHidden);
    }
}
