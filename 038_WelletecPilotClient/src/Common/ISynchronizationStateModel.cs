using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.Client.Common
{
    /// <summary>
    /// A view model of one stored object that shows how far the object is synchronized with the
    /// server (sent, waiting, downloading, ...), as the lists' state marks read it.
    /// </summary>
    public interface ISynchronizationStateModel
    {
        SynchronizationState SynchronizationState { get; }
    }
}
