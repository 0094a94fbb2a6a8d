namespace Welletec.Pilot.Client.Signature
{
    /// <summary>
    /// Сценарии для сохранения версии
    /// </summary>
    public enum CreateVersion
    {
        /// <summary>
        /// Не сохранять версию
        /// </summary>
        Never,
        /// <summary>
        /// Сохранить версию только, если не было ошибок при проставлении подписей.
        /// </summary>
        OnInjection,
        /// <summary>
        /// Сохранять версию всегда
        /// </summary>
        Always,
    }
}
