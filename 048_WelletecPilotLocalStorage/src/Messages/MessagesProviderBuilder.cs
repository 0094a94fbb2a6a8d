/*
 * Builds the message stack and exposes it through one queued front. A MessagesProvider with a
 * LocalMessageValidator is wrapped by MessagesProviderTransaction, which is wrapped by
 * MessagesProviderThread. Provider and Listener both return that same thread object, so every call
 * from either side is enqueued rather than run on the caller. Start starts the queue and Dispose
 * stops it.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Core.Search;

namespace Welletec.Pilot.LocalStorage.Messages
{
    internal class MessagesProviderBuilder : IMessagesProviderBuilder
    {
        private readonly MessagesProviderThread _messageProviderThread;

        public MessagesProviderBuilder(
            MessagesStorage storage,
            DataClasses.INPerson currentPerson,
            IRemoteMessages remoteMessages,
            IExceptionListener exceptionListener,
            IMessagesProviderListener listener,
            IRemoteNotificationListener notificationListener,
            IMessageSearch messageSearch,
            ILocalSearchIndexUpdater searchUpdater)
        {
            var messageValidator = new LocalMessageValidator();
            var provider = new MessagesProvider(currentPerson, 
                storage, remoteMessages, listener, notificationListener, 
                messageValidator, messageSearch, searchUpdater);
            // The storage serves as the transaction source, and the provider is passed twice
            // because it acts as both the provider and the remote-message listener.
            var providerTransaction = new MessagesProviderTransaction(storage, provider, provider);
            _messageProviderThread = new MessagesProviderThread(providerTransaction, providerTransaction, exceptionListener);

        }

        public IMessagesProvider Provider { get { return _messageProviderThread; } }
        
        public IRemoteMessagesListener Listener { get { return _messageProviderThread; } }


        public void Start()
        {
            _messageProviderThread.Start();
        }

        public void Dispose()
        {
            // Only the queue is stopped; the storage and other injected objects are left to their
            // owners.
            _messageProviderThread?.Stop();
        }
    }
}
