using System.Threading.Tasks;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    /// <summary>
    /// Интерфейс, который объявляет, что класс является обработчиком уведомлений <see cref="T"/>.
    /// Может быть зарегистрирован с помощью контейнера IOC и загружен через плагины.
    /// </summary>
    public interface INotificationHandler<T>
    {
        /// <summary>
        /// Обработчик уведомлений <see cref="T"/>
        /// </summary>
        /// <param name="personId">Id пользователя, который инициировал действие.</param>
        /// <param name="notification">Параметры уведомления.</param>
        Task HandleAsync(int personId, T notification);
    }
}
