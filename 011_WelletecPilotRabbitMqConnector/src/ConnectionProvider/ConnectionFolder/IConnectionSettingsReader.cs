using Welletec.Pilot.RabbitMqConnector.ConnectionProvider.Settings;

namespace Welletec.Pilot.RabbitMqConnector.ConnectionProvider.ConnectionFolder
{
    /// <summary>
    /// Reads and writes the saved connection settings. Load returns null when none are saved.
    /// </summary>
    public interface IConnectionSettingsReader
    {
        ConnectionSettings Load();

        void Save(ConnectionSettings settings);
    }
}
