using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// The client's connection state as the options dialog reads it (settings that need the
    /// server are refused while offline).
    /// </summary>
    public interface IClientConnectionInfoProvider
    {
        ClientConnectionState ClientConnectionState { get; }
    }
}
