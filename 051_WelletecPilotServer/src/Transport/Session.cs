using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Transport;
using log4net;

namespace Welletec.Pilot.Server.Transport
{
    /// <summary>
    /// One client connection of the transport server. Calls are passed to the ISession the registry
    /// builds for it; data the server pushes to the client is queued as numbered packets and handed
    /// out on the client's long-polling /callback requests.
    /// The client acknowledges packets by returning the id of the last packet it received in the
    /// CallbackId cookie; acknowledged packets are dropped, the others are sent again. A request
    /// without that cookie acknowledges each packet as soon as it is written.
    /// A session that sees no request for sessionTimeout milliseconds closes itself.
    /// </summary>
    internal class Session : ISessionCallback
    {
        private const string CALLBACK_ID_COOKIE = "CallbackId";
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Session));

        private readonly object _locker = new object();
        private readonly ISessionRegistry _registry;
        private readonly ISession _session;
        private readonly int _callbackTimeout;
        private readonly int _sessionTimeout;
        private readonly Func<Session, Task> _closeSession;
        private readonly LinkedList<CallbackPacket> _packets = new LinkedList<CallbackPacket>();
        private readonly Timer _sessionTimer;
        private readonly Timer _callbackTimer;
        private Context _waitingContext;
        private bool _waitingAcknowledges;
        private long _lastPacketId;
        private int _activeRequests;
        private bool _callbacksRestored;
        private bool _closed;

        public Session(ISessionRegistry registry, int callbackTimeout, int sessionTimeout, Func<Session, Task> closeSession,
            IMarshallingFactory marshallingFactory, IPEndPoint endPoint)
        {
            Id = Guid.NewGuid();
            _registry = registry;
            _callbackTimeout = callbackTimeout;
            _sessionTimeout = sessionTimeout;
            _closeSession = closeSession;
            _callbackTimer = new Timer(OnCallbackTimeout, null, Timeout.Infinite, Timeout.Infinite);
            _sessionTimer = new Timer(OnSessionTimeout, null, _sessionTimeout, Timeout.Infinite);
            _session = registry.NewSession(this, marshallingFactory, endPoint, Id);
        }

        public Guid Id { get; }

        public event EventHandler Closed;

        /// <summary>
        /// Runs one RPC call and writes its result; a call with no result gets an empty body.
        /// Errors go up to the transport server, which sends them to the client.
        /// </summary>
        public async Task ProcessCallRequestAsync(Context context, ICallData data)
        {
            Interlocked.Increment(ref _activeRequests);
            Touch();
            try
            {
                var result = await _session.CallAsync(data, context.BearerToken);
                RestoreCallbacks();
                if (result == null)
                    context.Send();
                else
                    context.SerializeAndSend(result);
            }
            finally
            {
                Interlocked.Decrement(ref _activeRequests);
                Touch();
            }
        }

        /// <summary>
        /// Answers at once with the oldest unacknowledged packet, or keeps the request open until a
        /// packet comes or callbackTimeout passes (then it gets an empty reply and the client asks
        /// again). A request still waiting when a newer one comes gets an empty reply.
        /// </summary>
        public void ProcessCallbackRequest(Context context)
        {
            Touch();
            var acknowledged = ParseCallbackId(context.GetCookie(CALLBACK_ID_COOKIE));
            var replies = new List<ResponseInfo>();
            var closed = false;
            lock (_locker)
            {
                if (_closed)
                {
                    closed = true;
                }
                else
                {
                    if (acknowledged.HasValue)
                    {
                        while (_packets.First != null && _packets.First.Value.Id <= acknowledged.Value)
                            _packets.RemoveFirst();
                    }

                    if (_waitingContext != null)
                    {
                        replies.Add(new ResponseInfo(_waitingContext, null));
                        _waitingContext = null;
                    }

                    if (_packets.First != null)
                    {
                        var packet = _packets.First.Value;
                        if (!acknowledged.HasValue)
                            _packets.RemoveFirst();
                        replies.Add(new ResponseInfo(context, packet));
                    }
                    else
                    {
                        _waitingContext = context;
                        _waitingAcknowledges = acknowledged.HasValue;
                        _callbackTimer.Change(_callbackTimeout, Timeout.Infinite);
                    }
                }
            }

            if (closed)
            {
                context.BadSession();
                return;
            }

            foreach (var reply in replies)
                SendReply(reply);
        }

        public void ProcessUrlRequest(Context context)
        {
            var result = _session.GetUrls(context.Request);
            if (!string.IsNullOrEmpty(result.Url))
                context.Redirect(result.Url);
            else
                context.Send(result.Html ?? string.Empty, "text/html");
        }

        public void ProcessServerInfoRequest(Context context)
        {
            context.Send(_session.GetServerInfo(), "application/json");
        }

        /// <summary>
        /// Queues data for the client. Throws ClosedCallbackException once the session is closed.
        /// </summary>
        public void Callback(byte[] data)
        {
            ResponseInfo? reply = null;
            lock (_locker)
            {
                if (_closed)
                    throw new ClosedCallbackException($"Session {Id} is closed");

                var packet = new CallbackPacket(++_lastPacketId, data);
                _packets.AddLast(packet);
                if (_waitingContext != null)
                {
                    reply = new ResponseInfo(_waitingContext, packet);
                    // A client that does not acknowledge gets each packet once.
                    if (!_waitingAcknowledges)
                        _packets.RemoveLast();
                    _waitingContext = null;
                    _callbackTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }

            if (reply.HasValue)
                SendReply(reply.Value);
        }

        /// <summary>
        /// Closes the session once: a waiting callback request is refused, Closed is raised, the
        /// packets not yet acknowledged are handed to the registry (kept under the session token
        /// for the client's next session) and the registry closes the inner session.
        /// </summary>
        public async Task CloseAsync(ISessionRegistry registry)
        {
            Context waitingContext;
            byte[][] unsentData;
            lock (_locker)
            {
                if (_closed)
                    return;
                _closed = true;
                waitingContext = _waitingContext;
                _waitingContext = null;
                unsentData = _packets.Select(p => p.Data).ToArray();
                _packets.Clear();
            }

            _sessionTimer.Dispose();
            _callbackTimer.Dispose();

            if (waitingContext != null)
            {
                try
                {
                    waitingContext.BadSession();
                }
                catch (Exception ex)
                {
                    Logger.Debug($"Failed to close callback request of session {Id}", ex);
                }
            }

            try
            {
                Closed?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Logger.Error($"Error in Closed handler of session {Id}", ex);
            }

            if (unsentData.Length > 0)
                registry.CloseCallback(_session, unsentData);
            await registry.CloseSessionAsync(_session);
        }

        /// <summary>
        /// Once the client has signed in (the inner session has a token), the data kept from its
        /// previous session under that token is queued for it, once per session.
        /// </summary>
        private void RestoreCallbacks()
        {
            if (_callbacksRestored || string.IsNullOrEmpty(_session.Token))
                return;

            _callbacksRestored = true;
            var restored = _registry.RestoreCallback(_session);
            if (restored == null)
                return;
            foreach (var data in restored)
            {
                try
                {
                    Callback(data);
                }
                catch (ClosedCallbackException)
                {
                    return;
                }
            }
        }

        private void Touch()
        {
            try
            {
                _sessionTimer.Change(_sessionTimeout, Timeout.Infinite);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void OnSessionTimeout(object state)
        {
            if (Volatile.Read(ref _activeRequests) > 0)
            {
                Touch();
                return;
            }

            Logger.Info($"Session {Id} timed out");
            _closeSession(this).ContinueWith(t => Logger.Error($"Failed to close timed out session {Id}", t.Exception),
                TaskContinuationOptions.OnlyOnFaulted);
        }

        private void OnCallbackTimeout(object state)
        {
            Context waitingContext;
            lock (_locker)
            {
                waitingContext = _waitingContext;
                _waitingContext = null;
            }

            if (waitingContext != null)
                SendReply(new ResponseInfo(waitingContext, null));
        }

        private void SendReply(ResponseInfo reply)
        {
            try
            {
                if (reply.Packet == null)
                {
                    reply.Context.Send();
                    return;
                }

                reply.Context.SetCookie(CALLBACK_ID_COOKIE, reply.Packet.Id.ToString());
                reply.Context.Send(reply.Packet.Data);
            }
            catch (Exception ex)
            {
                // The client went away; an unacknowledged packet is sent again on its next request.
                Logger.Debug($"Failed to send callback reply of session {Id}", ex);
            }
        }

        private static long? ParseCallbackId(string value)
        {
            if (long.TryParse(value, out var id))
                return id;
            return null;
        }
    }
}
