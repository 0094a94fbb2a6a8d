using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage.Nullable;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;

namespace Welletec.Pilot.LocalStorage.Messages
{
    /// <summary>
    /// Builds the client's remote messages over the messages API. The listener of the server's
    /// answers is set later (the messages provider is built after the remote messages), so the
    /// remote messages get a nullable holder; Start registers them for the server's message
    /// callbacks, Stop detaches the listener so nothing more is delivered.
    /// </summary>
    internal class RemoteMessagesBuilder : IConnectionLostListener
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(RemoteMessagesBuilder));

        private readonly NullableRemoteMessagesListener _listener = new NullableRemoteMessagesListener();
        private readonly RemoteMessages _remoteMessages;
        private readonly ICallbackRegistration _callbackRegistration;
        private readonly IExceptionListener _exceptionListener;
        private bool _started;

        public RemoteMessagesBuilder(IMessagesApi messagesApi, ICallbackRegistration callbackRegistration, IExceptionListener exceptionListener)
        {
            _callbackRegistration = callbackRegistration ?? throw new ArgumentNullException(nameof(callbackRegistration));
            _exceptionListener = exceptionListener ?? throw new ArgumentNullException(nameof(exceptionListener));
            _remoteMessages = new RemoteMessages(messagesApi, _listener);
        }

        public IRemoteMessages RemoteMessages => _remoteMessages;

        public void SetRemoteListener(IRemoteMessagesListener listener)
        {
            _listener.Listener = listener;
        }

        public void Start()
        {
            if (_started) return;
            try
            {
                _callbackRegistration.RegisterMessagesCallback(_remoteMessages);
                _started = true;
            }
            catch (Exception e)
            {
                _exceptionListener.HandleError(e);
            }
        }

        public void Stop()
        {
            _listener.Listener = null;
        }

        public void ConnectionLost(Exception ex = null)
        {
            Logger.Info($"Messages connection lost. {ex?.Message}");
        }
    }
}
