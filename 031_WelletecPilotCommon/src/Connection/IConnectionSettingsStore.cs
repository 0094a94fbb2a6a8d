namespace Welletec.Pilot.Common.Connection
{
    /// <summary>
    /// Keeps the client's connection settings and its OIDC tokens; the programs store them in their
    /// own settings files.
    /// </summary>
    public interface IConnectionSettingsStore
    {
        ConnectionParams ConnectionSettings { get; set; }

        Tokens Tokens { get; set; }

        /// <summary>
        /// The server address of the current settings, without the database name.
        /// </summary>
        string GetConnectionString();
    }
}
