namespace Welletec.Pilot.Client
{
    /// <summary>
    /// Stages of clearing the local cache, in the order they are listed.
    /// </summary>
    public enum LocalCacheCleanerState
    {
        /// <summary>
        /// Состояние "отсутствует". Является состоянием по умолчанию
        /// </summary>
        None,

        /// <summary>
        /// Состояние "Идет поиск файлов"
        /// </summary>
        SearchingForFiles,

        /// <summary>
        /// Состояние "Идет расчет общего размера удаляемых файлов"
        /// </summary>
        CalculatingTotalSize,

        /// <summary>
        /// Состояние "Производится очистка локального кэша"
        /// </summary>
        Cleaning
    }
}
