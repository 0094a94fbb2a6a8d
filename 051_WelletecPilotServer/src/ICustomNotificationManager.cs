/*
 * Tracks subscriptions keyed by a name and token pair, supporting add, remove and query.
 */
namespace Welletec.Pilot.Server
{
    public interface ICustomNotificationManager
    {
        void Subscribe(string name, string token);
        void Unsubscribe(string name, string token);
        bool IsSubscribed(string name, string token);
    }
}
