namespace Welletec.Pilot.PostgresConnector
{
    /// <summary>
    /// The database engine a storage class is written for, as named by the storage attributes.
    /// </summary>
    public enum DatabaseType
    {
        Postgres
    }
}
