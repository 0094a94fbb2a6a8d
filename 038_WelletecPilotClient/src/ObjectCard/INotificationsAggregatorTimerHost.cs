using System.Windows.Threading;

namespace Welletec.Pilot.Client.ObjectCard
{
    /// <summary>
    /// раскапсулирует таймер, чтобы он был виден и остальным внутренним тасктимерным слушателям
    /// </summary>
    public interface INotificationsAggregatorTimerHost
    {
        /// <summary>
        /// Has a setter so the host can replace the timer that listeners share.
        /// </summary>
        DispatcherTimer AggregationTimer { get; set; }
    }
}
