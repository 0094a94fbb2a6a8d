/*
 * Wraps one HttpListener request/response pair for the server's transport layer: it reads and
 * checks the incoming request (path, raw URL, body, bearer token, cookies, client address) and
 * writes exactly one reply, plain text, raw bytes, a serialized object or a serialized exception.
 * Each Send, redirect or error method finishes by closing the response, so only one of them should
 * be called per context. ValidateRequestSize is meant to run before DecodeInputStream, and
 * exceptions it throws map to specific status codes in Send(Exception).
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Server.Transport
{
    class Context
    {
        private readonly HttpListenerContext _httpContext;
        /// <summary>
        /// Name of a proxy header carrying the client IP, consulted by GetRemoteEndPoint only when
        /// non-blank.
        /// </summary>
        private readonly string _realIpHeaderName;
        private readonly bool _isHeaderUsed;

        public Context(HttpListenerContext httpContext, string realIpHeaderName = null)
        {
            _httpContext = httpContext;
            _realIpHeaderName = realIpHeaderName;
            _isHeaderUsed = !string.IsNullOrWhiteSpace(_realIpHeaderName);
            // CORS headers are added at construction, so every reply from this context carries
            // them, including errors and redirects.
            _httpContext.Response.Headers.Add("Access-Control-Allow-Origin", "*");
            _httpContext.Response.Headers.Add("Access-Control-Allow-Headers", "Origin, X-Requested-With, Content-Type, Accept");
        }

        /// <summary>
        /// Holds the URL path, not the HTTP verb, which is why ValidateRequestSize compares it with
        /// "/call".
        /// </summary>
        public string Method => _httpContext.Request.Url.AbsolutePath;
        public string Request => _httpContext.Request.RawUrl;

        public Stream DecodeInputStream()
        {
            return RpcInputLimits.Default.OpenHttpBody(
                _httpContext.Request.InputStream,
                _httpContext.Request.ContentLength64,
                _httpContext.Request.Headers["Content-Encoding"]);
        }

        public string BearerToken
        {
            get
            {
                // Missing or empty header yields null; otherwise the part after the scheme is
                // returned, e.g. "Bearer abc" gives "abc".
                string auth = _httpContext.Request.Headers["Authorization"];
                if (string.IsNullOrEmpty(auth))
                    return null;
                return AuthenticationHeaderValue.Parse(auth).Parameter;
            }
        }

        public void Redirect(string url)
        {
            _httpContext.Response.Redirect(url);
            _httpContext.Response.Close();
        }

        public string GetCookie(string name)
        {
            var cookie = _httpContext.Request.Cookies[name];
            if (cookie == null)
                return string.Empty;

            return cookie.Value;
        }

        public void SetCookie(string name, string value)
        {
            _httpContext.Response.AppendCookie(new Cookie(name, value));
        }

        public void SetCookie(string name, string value, string path)
        {
            _httpContext.Response.AppendCookie(new Cookie(name, value, path));
        }

        public void SetCookie(string name, string value, string path, string domain)
        {
            _httpContext.Response.AppendCookie(new Cookie(name, value, path, domain));
        }

        public void ValidateRequestSize()
        {
            var limits = RpcInputLimits.Default;
            // A null RawUrl counts as length 0; both the URL length and the declared body length
            // must be within the default limits, otherwise a 413 follows through Send(Exception).
            if ((_httpContext.Request.RawUrl?.Length ?? 0) > limits.MaxUrlLength ||
                _httpContext.Request.ContentLength64 > limits.MaxRequestBytes)
            {
                throw new InputLimitExceededException();
            }

            // Only the "/call" path may carry a body; any other path with a body is rejected as
            // 400 by Send(Exception).
            if (_httpContext.Request.HasEntityBody && Method != "/call")
                throw new InvalidDataException("Request body is only supported for RPC calls.");
        }

        public string GetRequestFromUrl()
        {
            // When there is no '?', IndexOf gives -1 and the whole raw URL is returned;
            // "/call?abc" gives "abc".
            return _httpContext.Request.RawUrl.Substring(_httpContext.Request.RawUrl.IndexOf('?') + 1);
        }

        public void BadSession()
        {
            // Disabling keep-alive makes the connection close after this 400 reply.
            _httpContext.Response.KeepAlive = false;
            _httpContext.Response.StatusCode = 400;
            _httpContext.Response.Close();
        }

        public void Send()
        {
            _httpContext.Response.StatusCode = 200;
            _httpContext.Response.Close();
        }

        public void Send(string message, string contentType = "text/plain")
        {
            _httpContext.Response.ContentType = contentType;
            _httpContext.Response.StatusCode = 200;
            var bytes = Encoding.UTF8.GetBytes(message);
            _httpContext.Response.Close(bytes, false);
        }

        public void Send(byte[] data)
        {
            _httpContext.Response.ContentType = "application/octet-stream";
            _httpContext.Response.StatusCode = 200;
            // Content length is set from the array, so a null data argument fails here before
            // anything is sent.
            _httpContext.Response.ContentLength64 = data.Length;
            _httpContext.Response.Close(data, false);
        }

        public void SerializeAndSend(object obj)
        {
            _httpContext.Response.ContentType = "application/octet-stream";
            _httpContext.Response.StatusCode = 200;
            var bytes = SerializeAndEncode(obj);
            _httpContext.Response.ContentLength64 = bytes.Length;
            _httpContext.Response.Close(bytes, false);
        }

        private byte[] SerializeAndEncode(object obj)
        {
            // Only an exact "gzip" value selects gzip; "gzip, deflate" falls through to the plain
            // proto serializer.
            if (_httpContext.Request.Headers["Accept-Encoding"] == "gzip")
            {
                // The Content-Encoding header is set here, before Close, so the client knows to
                // decompress the body.
                _httpContext.Response.Headers["Content-Encoding"] = "gzip";
                return CachingTransportSerializer.SerializeGZip(obj);
            }

            return CachingTransportSerializer.SerializeProto(obj);
        }

        public void Send(Exception ex)
        {
            var data = ProtoExceptionInfo.GetExceptionData(ToLegacyWireException(ex));
            _httpContext.Response.ContentType = "application/octet-stream";
            // Input-limit errors map to 413, InvalidDataException to 400, everything else to 500;
            // the input-limit case is checked first.
            _httpContext.Response.StatusCode = ex is InputLimitExceededException ? (int)HttpStatusCode.RequestEntityTooLarge :
                ex is InvalidDataException ? (int)HttpStatusCode.BadRequest :
                (int)HttpStatusCode.InternalServerError;
            _httpContext.Response.KeepAlive = false;
            _httpContext.Response.Close(data, false);
        }

        public void SendUnauthorized(Exception ex)
        {
            var data = ProtoExceptionInfo.GetExceptionData(ToLegacyWireException(ex));
            _httpContext.Response.ContentType = "application/octet-stream";
            _httpContext.Response.KeepAlive = false;
            _httpContext.Response.StatusCode = 401;
            _httpContext.Response.Close(data, false);
        }

        /// <summary>
        /// Converts newer authentication and server exceptions into the older wire types, recursing
        /// through InnerException; a null argument returns null.
        /// </summary>
        internal static Exception ToLegacyWireException(Exception ex)
        {
            if (ex is InvalidCredentialsException || ex is AmbiguousLoginException ||
                ex is AuthenticationModeForbiddenException || ex is ClientAddressNotAllowedException)
            {
                // The inner exception is converted and then cast, so an inner that is not a
                // security denial becomes null, e.g. an InvalidCredentialsException wrapping an
                // IOException loses the IOException.
                return new PilotSecurityAccessDeniedException(ex.Message,
                    ToLegacyWireException(ex.InnerException) as PilotSecurityAccessDeniedException);
            }

            if (ex is PilotServerNotFoundException || ex is PilotServerAccessDeniedException ||
                ex is PilotSearchQueryException)
            {
                return new PilotServerException(ex.Message, ToLegacyWireException(ex.InnerException));
            }

            return ex;
        }

        public IPEndPoint GetRemoteEndPoint()
        {
            // A parseable header address wins with port 0; a missing or invalid value falls back
            // to the socket's remote endpoint.
            if (_isHeaderUsed && IPAddress.TryParse(_httpContext.Request.Headers[_realIpHeaderName], out var realIp))
                return new IPEndPoint(realIp, 0);

            return _httpContext.Request.RemoteEndPoint;
        }
    }
}
