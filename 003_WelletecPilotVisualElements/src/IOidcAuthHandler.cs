using System.ComponentModel;
using System.Threading.Tasks;
using Welletec.Pilot.Common.Connection;

namespace Welletec.Pilot.VisualElements
{
    /// <summary>
    /// Описывает контроллер OIDC-автоматизации процесса аутентификации и выхода пользователя из системы.
    /// </summary>
    public interface IOidcAuthHandler : INotifyPropertyChanged
    {
        /// <summary>
        /// Получает значение, определяющее, выполнен ли в данный момент вход в систему через OIDC.
        /// </summary>
        bool IsOidcSignedIn { get; }

        /// <summary>
        /// Получает имя текущего пользователя, вошедшего в систему через OIDC.
        /// </summary>
        string CurrentUserName { get; }

        /// <summary>
        /// Асинхронно выполняет аутентификацию пользователя с использованием OIDC с заданными параметрами подключения.
        /// </summary>
        Task AuthOidcAsync(ConnectionParams connectionParams);

        /// <summary>
        /// Асинхронно выполняет выход текущего пользователя из OIDC-сеанса.
        /// </summary>
        Task LogoutOidcAsync();
    }
}
