using System;
using Welletec.Pilot.LocalStorage.Messages.Database;
using log4net;

namespace Welletec.Pilot.LocalStorage.Messages
{
    /// <summary>
    /// Opens (creating and upgrading as needed) the messages database beside the object database
    /// and hands its storage out twice: to the messages provider, and as the reader the search
    /// indexing pages through. Dispose closes it.
    /// </summary>
    internal class MessagesStorageConnector : IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(MessagesStorageConnector));

        private readonly MessagesStorage _storage;

        public MessagesStorageConnector(string fileName)
        {
            _storage = new MessagesStorage(new MessagesDatabaseConnector().Connect(fileName));
            Logger.InfoFormat("Messages storage {0} opened", fileName);
        }

        public MessagesStorage MessageStorage => _storage;

        public IIndexingMessageStorageReader IndexingMessageStorageReader => _storage;

        public void Dispose()
        {
            _storage.Dispose();
        }
    }
}
