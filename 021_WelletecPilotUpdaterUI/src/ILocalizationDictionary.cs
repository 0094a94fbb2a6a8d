namespace Welletec.Pilot.Updater.UI
{
    /// <summary>
    /// Интерфейс словаря строк локализации
    /// </summary>
    public interface ILocalizationDictionary
    {
        /// <summary>
        /// Получить локализованное значение по ключу
        /// </summary>
        string GetLocalizedValue(string key);
    }
}
