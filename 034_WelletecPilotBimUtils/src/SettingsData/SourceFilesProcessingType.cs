namespace Welletec.Pilot.BimUtils.SettingsData
{
    /// <summary>
    /// Перечисление для указания типа обработки входных файлов
    /// </summary>
    public enum SourceFilesProcessingType
    {
        /// <summary>
        /// Файлы создаются автоматически
        /// </summary>
        Automatic,

        /// <summary>
        /// Файлы выбираются в ручную 
        /// </summary>
        Manual
    }
}
