/*
 * Runs an HttpListener-based RPC endpoint that keeps client sessions keyed by a Guid carried in
 * the SID cookie. Start registers the URL prefixes and begins an accept loop that hands each
 * request to a thread-pool task, where ProcessMethodsAsync routes it by path. /connect creates and
 * stores a Session; /get, /call and /callback act on the caller's session; / and /url run against
 * a throwaway session that is closed right afterwards. Removal always goes through
 * CloseSessionAsync, which each Session also receives. Every change in the session count is
 * reported to the registry, and ids released by ReleaseSessionAsync are refused from then on.
 */
using log4net;
using Welletec.Pilot.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Server.Transport
{
    public class TransportServer : ISessionReleaseCommandListener, IDisposable
    {
        /// <summary>
        /// Used only on Windows; if HttpApi rejects it, the fact is just logged.
        /// </summary>
        private const int QUEUE_LENGHT = 10000;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(TransportServer));
        private readonly ISessionRegistry _registry;
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<Guid, Session> _sessions = new ConcurrentDictionary<Guid, Session>();
        /// <summary>
        /// Filled only by ReleaseSessionAsync and never cleared here, so a client still holding
        /// such an SID keeps getting UnauthorizedException.
        /// </summary>
        private readonly ConcurrentHashSet<Guid> _disconnectedSessions = new ConcurrentHashSet<Guid>();
        private readonly int _callbackTimeout;
        private readonly int _sessionTimeout;
        /// <summary>
        /// Written by Start and Stop and read by the accept loop on another thread.
        /// </summary>
        private volatile bool _listening = false;
        private readonly string _realIpHeaderName;

        public TransportServer(ISessionRegistry registry, int callbackTimeout, int sessionTimeout, string realIpHeaderName = null)
        {
            // Failures while writing a response, such as a client that has gone away, are ignored
            // by the listener instead of being thrown.
            _listener.IgnoreWriteExceptions = true;
            _registry = registry;
            _callbackTimeout = callbackTimeout;
            _sessionTimeout = sessionTimeout;
            _realIpHeaderName = realIpHeaderName;
        }

        public void Dispose()
        {
            Stop();
        }

        public void Start(IEnumerable<string> urls)
        {
            foreach (string url in urls)
                _listener.Prefixes.Add(url + "/");
            // Set before the listener starts so the loop condition already holds when LoopAsync
            // begins.
            _listening = true;
            _listener.Start();
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && !HttpApi.SetRequestQueueLength(_listener, QUEUE_LENGHT))
                Logger.Info($"Queue length {QUEUE_LENGHT} is not accepted");
            // Not awaited, so Start returns while the loop keeps accepting requests in the
            // background.
            LoopAsync();
        }

        public void Stop()
        {
            // Makes Stop idempotent; a Dispose after Stop does nothing more.
            if (!_listening)
                return;
            _listening = false;
            CloseSessions();
            _listener.Close();
        }

        private void CloseSessions()
        {
            // Closing works on snapshots, which can miss sessions added in the meantime, so the
            // check repeats until the dictionary is empty; each close blocks synchronously.
            while (_sessions.Any())
            {
                foreach (var session in _sessions.ToArray())
                    CloseSessionAsync(session.Value).GetAwaiter().GetResult();
            }
        }

        private async Task LoopAsync()
        {
            while (_listening && _listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                // Not awaited, so requests are handled concurrently and the loop goes straight
                // back to waiting.
                Task.Run(() => ProcessRequestAsync(context));
            }
        }

        private Guid GetSessionId(Context context)
        {
            // A missing, empty or non-Guid SID yields Guid.Empty, which matches no stored session,
            // so session-bound methods see null.
            string sid = context.GetCookie("SID");
            if (string.IsNullOrEmpty(sid))
                return Guid.Empty;
            Guid id;
            if (Guid.TryParse(sid, out id))
                return id;
            return Guid.Empty;
        }

        private async Task ProcessRequestAsync(HttpListenerContext httpListenerContext)
        {
            var context = new Context(httpListenerContext, _realIpHeaderName);
            // A HttpListenerException is swallowed. Authorization failures get an unauthorized
            // response. Any other error is logged at Info level and sent back to the client, and a
            // failed send is logged as an error.
            try
            {
                // Checked before routing, so an oversized request fails before any handler runs.
                context.ValidateRequestSize();
                await ProcessMethodsAsync(context);
            }
            catch (HttpListenerException)
            {
            }
            catch (Exception exc)
            when (exc is UnauthorizedException || exc is UnauthorizedAccessException)
            {
                try
                {
                    context.SendUnauthorized(exc);
                }
                catch
                {
                }
            }
            catch (Exception exc)
            {
                Logger.Info("ProcessRequest error", exc);
                try
                {
                    context.Send(exc);
                }
                catch (Exception exc2)
                {
                    Logger.Error("ProcessRequest Send error", exc2);
                }
            }
        }

        private async Task ProcessMethodsAsync(Context context)
        {
            var id = GetSessionId(context);
            // Checked before the lookup because a released id is no longer in _sessions and would
            // otherwise look like a plain unknown session.
            if (_disconnectedSessions.Contains(id))
            {
                Logger.Error($"{context.Method} was called for closed session: {id}");
                throw new UnauthorizedException("Session was closed by server");
            }
            // session stays null for unknown ids: /connect, / and /url ignore it, /disconnect just
            // skips closing, and the others answer BadSession.
            _sessions.TryGetValue(id, out var session);
            switch (context.Method)
            {
                case "/connect":
                    DoConnect(context);
                    break;
                case "/get":
                    await DoGetAsync(context, session);
                    break;
                case "/call":
                    await DoCallAsync(context, session);
                    break;
                case "/callback":
                    DoCallback(context, session);
                    break;
                case "/disconnect":
                    await DoDisconnectAsync(context, session);
                    break;
                case "/":
                    await DoServerInfoAsync(context);
                    break;
                case "/url":
                    await DoUrlAsync(context);
                    break;
                case "/favicon.ico": break;
                default:
                    {
                        // Caught by the generic handler in ProcessRequestAsync, which sends the
                        // exception to the client.
                        throw new ArgumentException("Unknown request [" + context.Method + "]");
                    }
            }
        }

        private Task DoUrlAsync(Context context)
        {
            return CallMethodWithNewSessionAsync((session) => session.ProcessUrlRequest(context), context);
        }

        private Task DoServerInfoAsync(Context context)
        {
            return CallMethodWithNewSessionAsync((session) => session.ProcessServerInfoRequest(context), context);
        }

        private void DoConnect(Context context)
        {
            var factory = new MarshallingFactory(RpcInputLimits.Default);
            // The session receives CloseSessionAsync as its close callback, so closes it starts go
            // through the same removal and count update.
            var session = new Session(_registry, _callbackTimeout, _sessionTimeout, CloseSessionAsync, factory, context.GetRemoteEndPoint());
            // The count is reported only if the new id was actually added.
            if (_sessions.TryAdd(session.Id, session))
                NotifySessionsCount();
            // Path "/" makes the cookie apply to all later /get, /call, /callback and /disconnect
            // requests.
            context.SetCookie("SID", session.Id.ToString(), "/");
            context.Send();
        }

        private async Task DoGetAsync(Context context, Session session)
        {
            if (session == null)
            {
                context.BadSession();
                return;
            }
            var requestStr = context.GetRequestFromUrl();
            byte[] callDataReader;
            try
            {
                // The GET payload arrives Base64Url-encoded in the URL; both a FormatException and
                // a null result become InvalidDataException, which the generic catch sends back.
                callDataReader = Base64Url.Decode(requestStr);
            }
            catch (FormatException)
            {
                throw new System.IO.InvalidDataException("Invalid GET RPC encoding.");
            }
            if (callDataReader == null)
                throw new System.IO.InvalidDataException("Invalid GET RPC encoding.");
            var data = new ByteCallData(callDataReader);
            await session.ProcessCallRequestAsync(context, data);
        }

        private async Task DoCallAsync(Context context, Session session)
        {
            if (session == null)
            {
                context.BadSession();
                return;
            }
            // The decoded stream is disposed only after the session has finished processing the
            // call.
            using (var input = context.DecodeInputStream())
            {
                var data = new StreamCallData(input);
                await session.ProcessCallRequestAsync(context, data);
            }
        }

        private void DoCallback(Context context, Session session)
        {
            if (session == null)
            {
                context.BadSession();
                return;
            }
            session.ProcessCallbackRequest(context);
        }

        private async Task DoDisconnectAsync(Context context, Session session)
        {
            if (session != null)
                await CloseSessionAsync(session);
            // Answered with an empty response whether or not a session was found.
            context.Send();
        }

        private async Task CloseSessionAsync(Session session)
        {
            // TryRemove lets only the first caller close the session; repeated or concurrent
            // calls, such as from Stop and a client's /disconnect, find it gone and do nothing.
            if (_sessions.TryRemove(session.Id, out var _))
            {
                await session.CloseAsync(_registry);
                NotifySessionsCount();
            }
        }

        public async Task ReleaseSessionAsync(Guid sessionId)
        {
            if (_sessions.TryGetValue(sessionId, out var session))
            {
                // Recorded before closing, so requests arriving during the close are already
                // refused; ids not found in _sessions are not recorded.
                _disconnectedSessions.TryAdd(sessionId);
                await CloseSessionAsync(session);
            }
        }

        private void NotifySessionsCount()
        {
            _registry.NotifySessionCount(_sessions.Count);
        }

        /// <summary>
        /// Creates a session that is never added to _sessions, runs the handler synchronously, and
        /// closes the session in finally even if the handler throws. These sessions are therefore
        /// never counted in NotifySessionsCount.
        /// </summary>
        private async Task CallMethodWithNewSessionAsync(Action<Session> method, Context context)
        {
            var factory = new MarshallingFactory(RpcInputLimits.Default);
            var session = new Session(_registry, _callbackTimeout, _sessionTimeout, CloseSessionAsync, factory, context.GetRemoteEndPoint());
            try
            {
                method(session);
            }
            finally
            {
                await session.CloseAsync(_registry);
            }
        }
    }
}
