using System;

namespace Welletec.Pilot.Common.Connection
{
    /// <summary>
    /// Checks the addresses users type in. A server address is "http[s]://host[:port]"; a
    /// database address adds the database name as its path, e.g. "http://host:5545/pilot-db".
    /// </summary>
    public static class ConnectionValidator
    {
        private const string DefaultScheme = "http://";

        /// <summary>
        /// Trims the address, adds "http://" when no scheme is given and drops trailing slashes.
        /// </summary>
        public static string NormalizeUri(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
                return string.Empty;

            var result = uri.Trim();
            if (result.IndexOf("://", StringComparison.Ordinal) < 0)
                result = DefaultScheme + result;

            return result.TrimEnd('/');
        }

        public static bool IsValidUrlToServer(string uri)
        {
            return TryParse(uri, out var url) && url.AbsolutePath == "/";
        }

        public static bool IsValidUrlToDatabase(string uri)
        {
            return TryParse(uri, out var url) && url.AbsolutePath.Trim('/').Length > 0;
        }

        /// <summary>
        /// True when the address names its port itself, e.g. "http://host:80"; false for
        /// "http://host", where the scheme's default port applies.
        /// </summary>
        public static bool DefaultPortSpecified(string uri)
        {
            var normalized = NormalizeUri(uri);
            var start = normalized.IndexOf("://", StringComparison.Ordinal) + 3;
            var end = normalized.IndexOfAny(new[] { '/', '?', '#' }, start);
            var authority = end < 0 ? normalized.Substring(start) : normalized.Substring(start, end - start);

            // Skips user info and the brackets of an IPv6 host, whose colons are not a port.
            authority = authority.Substring(authority.LastIndexOf('@') + 1);
            var hostEnd = authority.StartsWith("[", StringComparison.Ordinal) ? authority.IndexOf(']') : -1;
            var colon = authority.IndexOf(':', hostEnd + 1);
            return colon >= 0 && colon < authority.Length - 1;
        }

        private static bool TryParse(string uri, out Uri url)
        {
            url = null;
            var normalized = NormalizeUri(uri);
            if (normalized.Length == 0)
                return false;

            if (!Uri.TryCreate(normalized, UriKind.Absolute, out url))
                return false;

            return (url.Scheme == Uri.UriSchemeHttp || url.Scheme == Uri.UriSchemeHttps)
                   && !string.IsNullOrEmpty(url.Host)
                   && string.IsNullOrEmpty(url.Query)
                   && string.IsNullOrEmpty(url.Fragment);
        }
    }
}
