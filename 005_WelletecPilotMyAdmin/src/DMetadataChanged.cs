namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// A database's metadata changed on the server: the version it has now.
    /// </summary>
    public class DMetadataChanged
    {
        public DMetadataChanged(string databaseName, long version)
        {
            DatabaseName = databaseName;
            Version = version;
        }

        public string DatabaseName { get; }

        public long Version { get; }
    }
}
