using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Redis
{
    /// <summary>
    /// Passes changes and person notifications on to the other servers of the cluster through
    /// Redis, in place of the local client notifiers.
    /// </summary>
    public interface IRedisNotifier : INotificationServiceRegistry, IPersonNotifier
    {
    }
}
