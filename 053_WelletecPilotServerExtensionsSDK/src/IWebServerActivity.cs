using System.Threading.Tasks;
using Welletec.Pilot.DataModifier;
using IAutomationEventContext = Welletec.Pilot.AutomationScripts.IAutomationEventContext;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    /// <summary>
    /// Интерфейс, который объявляет, что класс является серверной web-активностью.
    /// Может быть зарегистрирован с помощью контейнера IOC и загружен через плагины.
    /// </summary>
    public interface IWebServerActivity
    {
        /// <summary>
        /// Has the same shape as IServerActivity; only the interface type marks it as a web
        /// activity.
        /// </summary>
        string Name { get; }

        Task RunAsync(IModifierBase modifier, IModifierBackend backend, IServerActivityContext serverActivityContext, IAutomationEventContext automationEventContext);
    }
}
