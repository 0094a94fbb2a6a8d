/*
 * Runs the RPC transport over HttpListener, routing each request by its path. Sessions are kept
 * under the Guid that is also written to the SID cookie. "/connect" creates a session, and "/get",
 * "/call" and "/callback" forward to it. "/disconnect" closes it, while "/" and "/url" use a
 * short-lived session. When the server releases a session, its id is added to a blocked set so
 * later requests on it fail. Call Start to begin accepting requests, and Stop or Dispose to close
 * every session and then the listener.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Transport;
using log4net;

namespace Welletec.Pilot.Server.Transport
{
    public class TransportServer : ISessionReleaseCommandListener, IDisposable
    {
        /// <summary>
        /// On Windows this length is requested for the HTTP request queue, and a refusal is only
        /// logged.
        /// </summary>
        private const int QUEUE_LENGHT = 10000;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(TransportServer));
        private readonly HttpListener _listener = new HttpListener();
        private readonly ISessionRegistry _registry;
        /// <summary>
        /// Live sessions only, so the session count sent to the registry is this dictionary's
        /// count.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Session> _sessions = new ConcurrentDictionary<Guid, Session>();
        /// <summary>
        /// Ids released by the server. The shown code only adds to this set, so requests carrying
        /// such an id keep being refused.
        /// </summary>
        private readonly ConcurrentHashSet<Guid> _disconnectedSessions = new ConcurrentHashSet<Guid>();
        private readonly int _callbackTimeout;
        private readonly int _sessionTimeout;
        /// <summary>
        /// Volatile so the accept loop sees the value that Stop writes from another thread.
        /// </summary>
        private volatile bool _listening;
        private readonly string _realIpHeaderName;

        public TransportServer(ISessionRegistry registry, int callbackTimeout, int sessionTimeout, string realIpHeaderName = null)
        {
            // Writes to clients that have gone away do not raise exceptions from the response.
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
            foreach (var url in urls) _listener.Prefixes.Add(url + "/");
            _listening = true;
            _listener.Start();
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                if (!HttpApi.SetRequestQueueLength(_listener, QUEUE_LENGHT)) Logger.Info($"Queue length {QUEUE_LENGHT} is not accepted");
            }
            // Not awaited, so Start returns while the loop keeps accepting in the background.
            LoopAsync();
        }

        public void Stop()
        {
            // A repeated call returns here, so Dispose after Stop does nothing more.
            if (!_listening)
                return;

            _listening = false;

            // Sessions are closed while the listener is still open, and only then is the listener
            // closed.
            CloseSessions();

            _listener.Close();
        }

        private void CloseSessions()
        {
            // Runs again after each snapshot, because sessions added during a pass would otherwise
            // stay open. Each close blocks until it completes.
            while (_sessions.Any())
            {
                var sessions = _sessions.ToArray();
                foreach (var keyValue in sessions)
                {
                    CloseSessionAsync(keyValue.Value).GetAwaiter().GetResult();
                }
            }
        }

        private async Task LoopAsync()
        {
            while (_listening && _listener.IsListening)
            {
                var httpListenerContext = await _listener.GetContextAsync();
                // Each request runs on the thread pool without being awaited, so the loop returns
                // to accept the next one at once.
                Task.Run(() => ProcessRequestAsync(httpListenerContext));
            }
        }

        /// <summary>
        /// A missing or unparseable SID gives Guid.Empty, and the session lookup then finds nothing
        /// unless a session exists under that id.
        /// </summary>
        private Guid GetSessionId(Context context)
        {
            var sid = context.GetCookie("SID");
            if (String.IsNullOrEmpty(sid))
                return Guid.Empty;

            Guid sessionId;
            if (Guid.TryParse(sid, out sessionId))
                return sessionId;
            return Guid.Empty;
        }

        private async Task ProcessRequestAsync(HttpListenerContext httpListenerContext)
        {
            try
            {
                using (var context = new Context(httpListenerContext, _realIpHeaderName))
                {
                    await ProcessMethodsAsync(context);
                }
            }
            catch (Exception ex)
            {
                var message = $"Error processing request {httpListenerContext.Request.HttpMethod} : {httpListenerContext.Request.RawUrl}";
                Logger.InfoFormat(message, ex);
                Debug.WriteLine(message);
                Debug.WriteLine(ex);

                // Only these three types get an error body: 400 for ArgumentOutOfRangeException
                // and 200 for the others. Any other exception, including the ArgumentException for
                // an unknown path, is only aborted.
                if (ex is ArgumentOutOfRangeException || ex is InvalidDataException || ex is MissingPrimaryKeyException)
                {
                    try
                    {
                        // A fresh Context is built here without the real-IP header name.
                        var context = new Context(httpListenerContext);
                        context.Status = ex is ArgumentOutOfRangeException ? 400 : 200;
                        if (ex is UnauthorizedException)
                            context.Status = 401;

                        context.Error = ex.ToString();
                        context.Send();
                    }
                    catch (Exception ex1)
                    {

                    }
                }
                // Runs for every failure, after any attempt to send an error.
                try
                {
                    httpListenerContext.Response.Abort();
                }
                catch (Exception ex2) { }
            }
        }

        private async Task ProcessMethodsAsync(Context context)
        {
            var sessionId = GetSessionId(context);
            // Checked before the lookup so that requests on a released session fail even while it
            // is still closing.
            if (_disconnectedSessions.Contains(sessionId))
            {
                Logger.Error($"{context.Method} was called for closed session: {sessionId}");
                throw new UnauthorizedException("Session was closed by server");
            }

            Session session;
            // The session may stay null, and the handlers that need one answer with BadSession.
            _sessions.TryGetValue(sessionId, out session);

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
                // Nothing is written for this path.
                case "/favicon.ico":
                    break;
                default:
                    throw new ArgumentException("Unknown request [" + context.Method + "]");
            }
        }

        private Task DoUrlAsync(Context context)
        {
            // Served by a throwaway session that is never added to _sessions or counted.
            return CallMethodWithNewSessionAsync(session => session.ProcessUrlRequest(context), context);
        }

        private Task DoServerInfoAsync(Context context)
        {
            return CallMethodWithNewSessionAsync(session => session.ProcessServerInfoRequest(context), context);
        }

        private void DoConnect(Context context)
        {
            // Each session gets its own factory with the default RPC input limits.
            var factory = new MarshallingFactory(RpcInputLimits.Default);
            // CloseSessionAsync is passed in so the session can remove itself through the same
            // path as an explicit disconnect.
            var session = new Session(_registry, _callbackTimeout, _sessionTimeout, CloseSessionAsync, factory, context.GetRemoteEndPoint());
            // The count is reported only when the add succeeds.
            if (_sessions.TryAdd(session.Id, session))
                NotifySessionsCount();
            // Path "/" makes the browser send the SID with every endpoint.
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
            // A GET carries the RPC in its URL as base64url. Both a FormatException and a null
            // result become InvalidDataException, which is sent back with status 200.
            var request = context.GetRequestFromUrl();
            byte[] decoded;
            try
            {
                decoded = Base64Url.Decode(request);
            }
            catch (FormatException)
            {
                throw new InvalidDataException("Invalid GET RPC encoding.");
            }
            if (decoded == null)
                throw new InvalidDataException("Invalid GET RPC encoding.");

            var data = new ByteCallData(decoded);
            await session.ProcessCallRequestAsync(context, data);
        }

        private async Task DoCallAsync(Context context, Session session)
        {
            if (session == null)
            {
                context.BadSession();
                return;
            }

            // The input stream is disposed only after the call has been processed.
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
            // An unknown or already closed session still gets an empty reply, so a repeated
            // disconnect succeeds.
            if (session != null)
            {
                await CloseSessionAsync(session);
            }
            context.Send();
        }

        private async Task CloseSessionAsync(Session session)
        {
            Session removedSession;
            // TryRemove lets only one caller close and report the session when Stop, disconnect
            // and release race.
            if (_sessions.TryRemove(session.Id, out removedSession))
            {
                await session.CloseAsync(_registry);
                NotifySessionsCount();
            }
        }

        /// <summary>
        /// Unknown ids are ignored. The id is blocked before closing starts, so requests that
        /// arrive meanwhile are refused.
        /// </summary>
        public async Task ReleaseSessionAsync(Guid sessionId)
        {
            Session session;
            if (_sessions.TryGetValue(sessionId, out session))
            {
                _disconnectedSessions.TryAdd(sessionId);
                await CloseSessionAsync(session);
            }
        }

        private void NotifySessionsCount()
        {
            _registry.NotifySessionCount(_sessions.Count);
        }

        /// <summary>
        /// Builds a session that is not registered, runs the method on it, and closes it in finally
        /// even when the method throws.
        /// </summary>
        private async Task CallMethodWithNewSessionAsync(Action<Session> method, Context context)
        {
            var serviceFactory = new MarshallingFactory(RpcInputLimits.Default);
            Session session = new Session(_registry, _callbackTimeout, _sessionTimeout, CloseSessionAsync, serviceFactory, context.GetRemoteEndPoint());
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
