/*
 * Turns a status into the Russian label the admin client prints: running, stopped, or unknown for
 * every other state, the pending ones included.
 */
namespace Welletec.Pilot.BimServer.pBimAdmin.BimServiceController
{
    static class ServiceStatusExtensions
    {
        public static string StatusToString(this ServiceStatus status)
        {
            string result;
            switch (status)
            {
            case ServiceStatus.Running:
                result = "Работает";
                break;
            case ServiceStatus.Stopped:
                result = "Остановлен";
                break;
            default:
                result = "Неизвестно";
                break;
            }

            return result;
        }
    }
}
