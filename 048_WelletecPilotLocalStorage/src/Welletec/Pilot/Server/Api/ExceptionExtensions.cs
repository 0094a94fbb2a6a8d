using System;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Server.Api
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// True when the error (or one it wraps) is a broken or missing connection to the server,
        /// which a new connection may cure; false for an answer the server gave, which a retry
        /// would get again.
        /// </summary>
        public static bool ReconnectCouldHelp(this Exception exception)
        {
            for (var e = exception; e != null; e = e.InnerException)
            {
                if (e is AggregateException aggregate && aggregate.InnerExceptions.Count > 1)
                {
                    foreach (var inner in aggregate.InnerExceptions)
                    {
                        if (inner.ReconnectCouldHelp())
                            return true;
                    }
                    return false;
                }

                if (e is TransportException || e is ClosedCallbackException ||
                    e is HttpRequestException || e is SocketException || e is IOException || e is TimeoutException)
                    return true;
            }
            return false;
        }
    }
}
