/*
 * Splits a "host:port" string at its last colon, so "[::1]:3128" yields ("[::1]", 3128). Null,
 * empty, colon-free or non-numeric-port input yields ("", 0).
 */
using System;

namespace Welletec.Pilot.Common.Utils
{
    public static class ProxyParser
    {
        public static (string address,int port) Parse(string proxyString)
        {
            var retval = ("", 0);
            if (string.IsNullOrEmpty(proxyString))
                return retval;
            var separatorIndex = proxyString.LastIndexOf(":", StringComparison.InvariantCultureIgnoreCase);
            if (separatorIndex == -1)
                return retval;
            var hostPart = proxyString.Substring(0, separatorIndex);
            // Takes everything after the colon. An empty part, as in "host:", fails to parse.
            var portPart = proxyString.Substring(separatorIndex + 1, proxyString.Length - separatorIndex - 1);
            if (!int.TryParse(portPart, out var port))
                return retval;
            retval = (hostPart, port);
            return retval;
        }
    }
}
