namespace Welletec.Pilot.Server.Core
{
    /// <summary>
    /// Server storage as the pool lends it to writers: the storage back end together with the
    /// server's own logic around it, such as applying inherited access after object updates.
    /// </summary>
    public interface IServerStorageLogic : IServerStorage
    {
    }
}
