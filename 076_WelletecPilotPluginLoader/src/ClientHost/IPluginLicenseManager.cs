namespace Welletec.Pilot.PluginLoader.ClientHost
{
    /// <summary>
    /// Интерфейс, описывающий механизам использования лицензий в клиенте
    /// </summary>
    public interface IPluginLicenseManager
    {
        /// <summary>
        /// Используем лицензию
        /// </summary>
        void Consume(int licenseType);

        /// <summary>
        /// Освобождаем лицензию
        /// </summary>
        void Release(int licenseType);
    }
}
