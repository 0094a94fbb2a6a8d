namespace Welletec.Pilot.VisualElements.Controls
{
    /// <summary>
    /// Состояние соединения
    /// </summary>
    public enum ClientConnectionState
    {
        /// <summary>
        /// Онлайн
        /// </summary>
        Online,
        /// <summary>
        /// Подключение
        /// </summary>
        Connecting,
        /// <summary>
        /// Нет настроек подключения
        /// </summary>
        NoSettings,
        /// <summary>
        /// Ошибка подключения
        /// </summary>
        Error,
        /// <summary>
        /// Оффлайн
        /// </summary>
        Offline,
        // Named by the desktop client (038).
        Unavailable,
        ClientOnly
    }
}
