namespace Welletec.Pilot.Client.SharingSettings
{
    /// <summary>
    /// Причина, по которой нельзя менять настройки доступа.
    /// </summary>
    public enum ReadOnlyReason
    {
        /// <summary>
        /// Можно менять настройки доступа.
        /// </summary>
        None,
        /// <summary>
        /// Настройки доступа нельзя менять, потому что у пользователя нет на этом права
        /// </summary>
        NoShareAccess,
        /// <summary>
        /// Выбраны оъекты, которые отказанны сборщиком сервера
        /// </summary>
        RejectedObjectsSelected,
        /// <summary>
        /// Выбраны объекты, которые перемещены в корзину
        /// </summary>
        MovedToRecycleBinObjectsSelected
    }
}
