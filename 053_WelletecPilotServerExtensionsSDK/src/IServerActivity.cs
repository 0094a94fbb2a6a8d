using System.Threading.Tasks;
using Welletec.Pilot.DataModifier;
using IAutomationEventContext = Welletec.Pilot.AutomationScripts.IAutomationEventContext;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    /// <summary>
    /// Интерфейс, который объявляет, что класс является серверной активностью.
    /// Может быть зарегистрирован с помощью контейнера IOC и загружен через плагины.
    /// </summary>
    public interface IServerActivity
    {
        /// <summary>
        /// Name identifies the activity, so it should be unique among loaded activities.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Receives both the modifier and the backend, so the activity can make changes through the
        /// modifier.
        /// </summary>
        Task RunAsync(IModifierBase modifier, IModifierBackend backend, IServerActivityContext serverActivityContext, IAutomationEventContext automationEventContext);
    }
}
