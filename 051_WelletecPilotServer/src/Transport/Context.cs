/*
 * Wraps one HttpListener request/response pair so the RPC server can read the body, headers,
 * cookies and client address, and then finish the exchange. The constructor stamps CORS headers on
 * the response, so every reply carries them. ValidateRequestSize checks the URL and the declared
 * body size against the same RpcInputLimits.Default that DecodeInputStream uses to open the body.
 * Each reply method closes the response, so one of them ends the exchange. Errors first pass
 * through ToLegacyWireException, which converts them to the exception types the wire format
 * carries, and are then mapped to HTTP status codes.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Server.Transport
{
    class Context
    {
        private readonly HttpListenerContext _httpContext;
        private readonly string _realIpHeaderName;
        private readonly bool _isHeaderUsed;
        
        public Context(HttpListenerContext httpContext, string realIpHeaderName = null)
        {
            _httpContext = httpContext;
            _realIpHeaderName = realIpHeaderName;
            // The real-IP header is consulted only when a non-blank name was given. A null, empty
            // or whitespace name leaves GetRemoteEndPoint on the socket address.
            _isHeaderUsed = !string.IsNullOrWhiteSpace(_realIpHeaderName);
            // Both CORS headers are added at construction, before any handler writes, so
            // redirects, errors and normal replies all allow any origin.
            _httpContext.Response.Headers.Add("Access-Control-Allow-Origin", "*");
            _httpContext.Response.Headers.Add("Access-Control-Allow-Headers", "Origin, X-Requested-With, Content-Type, Accept");
        }

        /// <summary>
        /// Only the path without the query: for "/call?x=1" this is "/call", the value
        /// ValidateRequestSize compares against.
        /// </summary>
        public string Method => _httpContext.Request.Url.AbsolutePath;
        public string Request => _httpContext.Request.RawUrl;

        public Stream DecodeInputStream()
        {
            // Body decoding is delegated to the shared default limits, which receive the raw
            // stream, the declared length and the Content-Encoding header.
            return RpcInputLimits.Default
                .OpenHttpBody(_httpContext.Request.InputStream,
                              _httpContext.Request.ContentLength64,
                              _httpContext.Request.Headers["Content-Encoding"]);
        }

        public string BearerToken
        {
            get
            {
                var auth = _httpContext.Request.Headers["Authorization"];
                if (string.IsNullOrEmpty(auth))
                    return null;

                // Parse throws FormatException on a malformed header. For "Bearer abc", Parameter
                // is "abc", and a scheme with no parameter yields null. Any scheme is accepted;
                // only its parameter is returned.
                var value = AuthenticationHeaderValue.Parse(auth);
                return value.Parameter;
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
            return cookie == null ? string.Empty : cookie.Value;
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
            // A null RawUrl counts as length 0. Exceeding either limit throws
            // InputLimitExceededException, which Send(Exception) turns into a 413.
            if ((_httpContext.Request.RawUrl?.Length ?? 0) > RpcInputLimits.Default.MaxUrlLength ||
                _httpContext.Request.ContentLength64 > RpcInputLimits.Default.MaxRequestBytes)
                throw new InputLimitExceededException();

            // A body on any path other than "/call" is rejected, and Send(Exception) maps the
            // resulting InvalidDataException to a 400.
            if (_httpContext.Request.HasEntityBody && Method != "/call")
                throw new InvalidDataException("Request body is only supported for RPC calls.");
        }

        public string GetRequestFromUrl()
        {
            // Returns everything after the first '?', so "/x?a=1" yields "a=1". With no '?',
            // IndexOf returns -1, and the whole RawUrl is returned.
            return _httpContext.Request.RawUrl
                .Substring(_httpContext.Request.RawUrl.IndexOf('?') + 1);
        }

        public void BadSession()
        {
            // Keep-alive is turned off so the connection closes after this 400 reply.
            _httpContext.Response.KeepAlive = false;
            _httpContext.Response.StatusCode = (int) HttpStatusCode.BadRequest;
            _httpContext.Response.Close();
        }

        public void Send()
        {
            _httpContext.Response.StatusCode = (int) HttpStatusCode.OK;
            _httpContext.Response.Close();
        }

        public void Send(string message, string contentType = "text/plain")
        {
            _httpContext.Response.ContentType = contentType;
            _httpContext.Response.StatusCode = (int) HttpStatusCode.OK;
            _httpContext.Response.Close(Encoding.UTF8.GetBytes(message), false);
        }

        public void Send(byte[] data)
        {
            _httpContext.Response.ContentType = "application/octet-stream";
            _httpContext.Response.StatusCode = (int) HttpStatusCode.OK;
            _httpContext.Response.ContentLength64 = data.Length;
            _httpContext.Response.Close(data, false);
        }

        public void SerializeAndSend(object obj)
        {
            _httpContext.Response.ContentType = "application/octet-stream";
            _httpContext.Response.StatusCode = (int)HttpStatusCode.OK;

            // SerializeAndEncode may add a Content-Encoding header, so the length is taken from
            // the encoded bytes rather than from the object.
            byte[] bytesToSend = SerializeAndEncode(obj);
            _httpContext.Response.ContentLength64 = bytesToSend.Length;
            _httpContext.Response.Close(bytesToSend, false);
        }

        private byte[] SerializeAndEncode(object obj)
        {
            string acceptEncoding = _httpContext.Request.Headers["Accept-Encoding"];
            // Only an Accept-Encoding value of exactly "gzip" selects compression. A list such as
            // "gzip, deflate" falls to the default plain protobuf encoding.
            switch (acceptEncoding)
            {
                case "gzip":
                {
                    _httpContext.Response.Headers["Content-Encoding"] = "gzip";
                    return CachingTransportSerializer.SerializeGZip(obj);
                }
                default:
                {
                    return CachingTransportSerializer.SerializeProto(obj);
                }
            }
        }

        public void Send(Exception ex)
        {
            var exceptionData = ProtoExceptionInfo.GetExceptionData(ToLegacyWireException(ex));
            _httpContext.Response.ContentType = "application/octet-stream";
            // The status depends on the type: InputLimitExceededException gives 413,
            // InvalidDataException gives 400, and anything else gives 500. The body is the
            // serialized, converted exception.
            _httpContext.Response.StatusCode = ex is InputLimitExceededException ? 413 : ex is InvalidDataException ? 400 : 500;
            _httpContext.Response.KeepAlive = false;
            _httpContext.Response.Close(exceptionData, false);
        }

        public void SendUnauthorized(Exception ex)
        {
            var exceptionData = ProtoExceptionInfo.GetExceptionData(ToLegacyWireException(ex));
            _httpContext.Response.ContentType = "application/octet-stream";
            _httpContext.Response.KeepAlive = false;
            _httpContext.Response.StatusCode = (int)HttpStatusCode.Unauthorized;
            _httpContext.Response.Close(exceptionData, false);
        }

        internal static Exception ToLegacyWireException(Exception ex)
        {
            // Access-related failures collapse to PilotSecurityAccessDeniedException. The inner
            // exception is converted recursively, and if it does not itself become that type, the
            // as cast leaves the new exception with no inner one.
            if (ex is InvalidCredentialsException ||
                ex is AmbiguousLoginException ||
                ex is AuthenticationModeForbiddenException ||
                ex is ClientAddressNotAllowedException)
                return new PilotSecurityAccessDeniedException(ex.Message, ToLegacyWireException(ex.InnerException) as PilotSecurityAccessDeniedException);
            // Server-side failures become PilotServerException and keep the recursively converted
            // inner exception. A null inner exception stays null, because null matches no is check
            // and is returned as it is.
            if (ex is PilotServerNotFoundException ||
                ex is PilotServerAccessDeniedException ||
                ex is PilotSearchQueryException ||
                ex is PilotServerInvalidArgumentException)
                return new PilotServerException(ex.Message, ToLegacyWireException(ex.InnerException));
            // Queue-unavailable errors become PilotServerException with no inner exception.
            if (ex is ExternalTaskQueueUnavailableException)
                return new PilotServerException(ex.Message);
            return ex;
        }

        public IPEndPoint GetRemoteEndPoint()
        {
            // The header wins only when it parses as an IP address. It carries no port, so 0 is
            // used, and a missing or unparsable value falls back to the socket's remote endpoint.
            if (_isHeaderUsed && IPAddress.TryParse(_httpContext.Request.Headers[_realIpHeaderName], out var realIp))
            {
                return new IPEndPoint(realIp, 0);
            }
            return _httpContext.Request.RemoteEndPoint;
        }
    }
}
