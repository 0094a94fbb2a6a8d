namespace Welletec.Pilot.Client.ECM
{
    /// <summary>
    /// Receives the outcome of a file publication: Handle for the result, OnError on failure,
    /// OnChanged after publication.
    /// </summary>
    public interface IPublishListener
    {
        /// <summary>
        /// Обработка опубликованного файла.
        /// </summary>
        /// <param name="filePath">Путь к опубликованному файлу.</param>
        /// <param name="sourceFilePath">Путь к исходному файлу</param>
        /// <returns>True, если обработка завершена без ошибок (при ошибке вуспользовать OnError).</returns>
        bool Handle(string filePath, string sourceFilePath);
        /// <summary>
        /// Вызывается в случае ошибки публикации.
        /// </summary>
        void OnError();
        /// <summary>
        /// Вызывается после публикации файла.
        /// </summary>
        void OnChanged();
    }
}
