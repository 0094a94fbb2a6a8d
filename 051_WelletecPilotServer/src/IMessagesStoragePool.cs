using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Pool of the message store: one shared reader, writers lent per action, and the message
    /// journal writer.
    /// </summary>
    public interface IMessagesStoragePool : IStoragePool<IMessageStorageReader, IMessageStorage, IJournalStorage>
    {
    }
}
