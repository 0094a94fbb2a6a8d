namespace Welletec.Pilot.Server.Core
{
    /// <summary>
    /// Pool of one database's server storage: a shared reader, writers lent for one action, and the
    /// journal of user actions.
    /// </summary>
    public interface IServerStoragePool : IStoragePool<IServerStorageReader, IServerStorage, IJournalStorage>
    {
    }
}
