using Welletec.Pilot.PluginObjects;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// The client's event aggregator, which the programs' containers register as the SDK's
    /// IEventAggregator: subscribers receive the messages of each IHandle&lt;T&gt; they implement,
    /// published on the caller's thread unless a marshaller is given. The same aggregator the
    /// plug-ins are handed.
    /// </summary>
    public class EventAggregator : PluginEventAggregator
    {
    }
}
