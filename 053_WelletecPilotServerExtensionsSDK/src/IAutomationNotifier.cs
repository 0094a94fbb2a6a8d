using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    /// <summary>
    /// Sends user notifications from automation code.
    /// </summary>
    public interface IAutomationNotifier
    {
        #region Синхронные методы

        /// <summary>
        /// Добавить в очередь замены уведомления (если действующий пользователь существует, то заменяются его уведомления, иначе всей системы)
        /// </summary>
        /// <param name="personId">Идентификатор пользователя-получателя. Если 0, то уведомление отправится всем пользователям кроме отправителя</param>
        /// <param name="obj">Объект, связанный с событием, по которому требуется оповещение</param>
        /// <param name="message">Текст сообщения</param>
        /// <param name="notificationName">Имя уведомления для сортировки в клиенте</param>
        void Notify(int personId, INObject obj, string message, string notificationName);
        #endregion
    }
}
