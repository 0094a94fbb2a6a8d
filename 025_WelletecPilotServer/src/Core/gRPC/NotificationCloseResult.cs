/*
 * Result holding how many subscriptions were closed.
 */
namespace Welletec.Pilot.Server.Core.gRPC
{
    public sealed class NotificationCloseResult
    {
        public int ClosedSubscriptions { get; set; }
    }
}
