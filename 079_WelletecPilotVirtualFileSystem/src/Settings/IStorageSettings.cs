namespace Welletec.Pilot.VirtualFileSystem.Settings
{
    public interface IStorageSettings
    {
        /// <summary>
        /// Определяет, включено ли обновление содержимого проектируемых файлов (без загрузки)
        /// </summary>
        bool IsAutoUpdateEnabled { get; }

        /// <summary>
        /// Извлекает длину имени папки проекции
        /// </summary>
        int MaxLengthProjectFolderName { get; }

        /// <summary>
        /// The check is made by file extension.
        /// </summary>
        bool IsFileTypeProhibited(string extension);
    }
}
