/*
 * HTTP message handler that adds a bearer access token to requests for /call and /get, and on a
 * 401 reply refreshes the token pair once, then resends a copy of the request. Both tokens sit in
 * one immutable pair that is swapped atomically, so a reader never sees a new access token next to
 * an old refresh token. Requests that hit a 401 at the same time share one in-flight refresh task,
 * which is cleared when its publisher's wait ends. Until SetTokens supplies an access token,
 * requests go out unchanged.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.Transport
{
    public class BearerTokenHandler : DelegatingHandler
    {
        /// <summary>
        /// Immutable holder that is replaced as a whole, so the access and refresh tokens always
        /// change together.
        /// </summary>
        public sealed class TokenPair
        {
            public readonly string AccessToken;
            public readonly string RefreshToken;

            public TokenPair(string accessToken, string refreshToken)
            {
                AccessToken = accessToken;
                RefreshToken = refreshToken;
            }
        }

        private readonly IRefreshTokenService _refreshTokenService;
        private TokenPair _tokens;
        /// <summary>
        /// Refresh currently in progress, or null; overlapping 401 replies await this one task
        /// instead of each calling the refresh service.
        /// </summary>
        private Task<bool> _refreshTask;

        /// <summary>
        /// Raised on a thread-pool thread after a successful refresh, with the new pair, outside
        /// the request's own flow.
        /// </summary>
        public event EventHandler<TokenRefreshedEventArgs> TokenRefreshed;

        public BearerTokenHandler(IRefreshTokenService refreshTokenService, HttpMessageHandler innerHandler)
            : base(innerHandler)
        {
            _refreshTokenService = refreshTokenService;
        }

        /// <summary>
        /// Replaces both tokens at once; a null or empty access token turns bearer handling off for
        /// later requests.
        /// </summary>
        public void SetTokens(string accessToken, string refreshToken)
        {
            Volatile.Write(ref _tokens, new TokenPair(accessToken, refreshToken));
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var tokens = Volatile.Read(ref _tokens);
            // Requests pass through untouched when no access token is set or the path does not
            // need one.
            if (string.IsNullOrEmpty(tokens?.AccessToken) || !NeedBearer(request))
                return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

            // Если уже идёт обновление токенов, сначала дожидаемся его.
            var refresh = Volatile.Read(ref _refreshTask);
            // Waiting here keeps the request from going out with a token that is about to be
            // replaced, which would only earn another 401; the refresh result itself is ignored at
            // this point.
            if (refresh != null)
                await AwaitWithCancellationAsync(refresh, cancellationToken).ConfigureAwait(false);

            // Re-read after the wait so the request uses the pair the refresh may have just
            // written.
            tokens = Volatile.Read(ref _tokens);
            var response = await SendWithAuthorizationHeaderAsync(request, tokens.AccessToken, cancellationToken).ConfigureAwait(false);
            if (response.StatusCode != HttpStatusCode.Unauthorized)
                return response;

            // The 401 reply is not returned, so it is disposed before either the synthetic reply
            // or the retry is produced.
            response.Dispose();

            // Если обновление неуспешно — отдаём 401 как ошибку сервера.
            if (!await EnsureRefreshedAsync(cancellationToken).ConfigureAwait(false))
            {
                var unauthorized = new HttpResponseMessage(HttpStatusCode.Unauthorized);
                // The body holds the bytes ProtoExceptionInfo.GetExceptionData builds for an
                // UnauthorizedAccessException, sent as application/octet-stream with a 401 status.
                unauthorized.Content = new ByteArrayContent(ProtoExceptionInfo.GetExceptionData(new UnauthorizedAccessException("Refresh token expired, need new client authentication")));
                unauthorized.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                return unauthorized;
            }

            // Повтор запроса с новым токеном.
            tokens = Volatile.Read(ref _tokens);
            // The original message has already been sent, so a copy with the same headers,
            // properties and buffered body is sent instead of the same object.
            var retry = await HttpRequestMessageExtensions.CloneAsync(request);
            return await SendWithAuthorizationHeaderAsync(retry, tokens.AccessToken, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Only requests whose path is exactly "/call" or "/get" (case-sensitive) get a token, and
        /// not when the request has a "SkipBearer" property, whatever its value; "/call/x" or
        /// "/Call" go out without one.
        /// </summary>
        private bool NeedBearer(HttpRequestMessage request)
        {
            if (request.Properties.TryGetValue("SkipBearer", out _))
                return false;

            var path = request.RequestUri.AbsolutePath;
            return path == "/call" || path == "/get";
        }

        private async Task<HttpResponseMessage> SendWithAuthorizationHeaderAsync(HttpRequestMessage request, string accessToken, CancellationToken cancellationToken)
        {
            // Важно: выставляем заголовок непосредственно перед отправкой, чтобы
            // запрос всегда использовал актуальный access token.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Joins the refresh already running if there is one; otherwise it starts DoRefreshAsync
        /// and tries to publish that task with CompareExchange, awaiting whichever task won. The
        /// publisher clears the slot in finally, even when its own wait is cancelled, so the next
        /// 401 after that can start a fresh refresh.
        /// </summary>
        private async Task<bool> EnsureRefreshedAsync(CancellationToken cancellationToken)
        {
            var task = Volatile.Read(ref _refreshTask);
            if (task != null)
                return await AwaitWithCancellationAsync(task, cancellationToken).ConfigureAwait(false);

            var newTask = DoRefreshAsync();
            if (Interlocked.CompareExchange(ref _refreshTask, newTask, null) != null)
                return await AwaitWithCancellationAsync(Volatile.Read(ref _refreshTask), cancellationToken).ConfigureAwait(false);

            try
            {
                return await AwaitWithCancellationAsync(newTask, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                Volatile.Write(ref _refreshTask, null);
            }
        }

        /// <summary>
        /// Returns false when no refresh token is held, or when the service returns null, an error,
        /// or an empty access token. When the reply lacks a refresh token the old one is kept:
        /// reply access "b" with an empty refresh and a held refresh "r" gives the pair ("b", "r").
        /// </summary>
        private async Task<bool> DoRefreshAsync()
        {
            var snapshot = Volatile.Read(ref _tokens);
            if (string.IsNullOrEmpty(snapshot.RefreshToken))
                return false;

            var result = await _refreshTokenService.RefreshTokenAsync(snapshot.RefreshToken).ConfigureAwait(false);
            if (result == null || result.IsError || string.IsNullOrEmpty(result.AccessToken))
                return false;

            var refreshToken = string.IsNullOrEmpty(result.RefreshToken) ? snapshot.RefreshToken : result.RefreshToken;
            var newTokens = new TokenPair(result.AccessToken, refreshToken);
            Volatile.Write(ref _tokens, newTokens);

            var args = new TokenRefreshedEventArgs(newTokens.AccessToken, newTokens.RefreshToken);
            // The event is raised on the thread pool and not awaited, so a slow or throwing
            // handler neither delays nor fails the request.
            Task.Run(() => TokenRefreshed?.Invoke(this, args), CancellationToken.None);
            return true;
        }

        /// <summary>
        /// Waits on a shared task while honouring only this caller's token: cancellation throws
        /// OperationCanceledException here but leaves the shared task running for the others. A
        /// null task yields default, which is false for the bool tasks used here.
        /// </summary>
        private static async Task<T> AwaitWithCancellationAsync<T>(Task<T> task, CancellationToken cancellationToken)
        {
            if (task == null)
                return default;

            if (task.IsCompleted)
                return await task.ConfigureAwait(false);

            var cancelTask = Task.Delay(Timeout.Infinite, cancellationToken);
            if (ReferenceEquals(await Task.WhenAny(task, cancelTask).ConfigureAwait(false), cancelTask))
                throw new OperationCanceledException(cancellationToken);

            return await task.ConfigureAwait(false);
        }
    }
}
