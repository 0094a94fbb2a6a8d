/*
 * Static helpers wrap WebClient for one-shot HTTP calls. Each method creates a client, performs a
 * single GET, POST, DELETE or PATCH, disposes the client and returns the reply body as a string.
 * The overloads that take form values send the pairs as a form-encoded body and decode the reply
 * bytes as UTF-8. ToQuery turns the same kind of collection into a URL query string.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Функции для работы с Web.
    /// </summary>
    public static class Http
    {
        public static string Get(string uri)
        {
            using (var client = new WebClient())
            {
                return client.DownloadString(uri);
            }
        }

        public static string Post(string uri, string body)
        {
            using (var client = new WebClient())
            {
                return client.UploadString(uri, body);
            }
        }

        /// <summary>
        /// UploadValues sends the pairs form-encoded; the reply bytes are decoded as UTF-8 after
        /// the client is disposed.
        /// </summary>
        public static string Post(string uri, NameValueCollection pairs)
        {
            byte[] resposebytes;
            using (var client = new WebClient())
            {
                resposebytes = client.UploadValues(uri, pairs);
            }

            return Encoding.UTF8.GetString(resposebytes);
        }

        /// <summary>
        /// Same as the form POST, but the request verb is overridden to DELETE.
        /// </summary>
        public static string Delete(string uri, NameValueCollection pairs)
        {
            byte[] resposebytes;
            using (var client = new WebClient())
            {
                resposebytes = client.UploadValues(uri, "DELETE", pairs);
            }

            return Encoding.UTF8.GetString(resposebytes);
        }

        /// <summary>
        /// Same as the form POST, but the request verb is overridden to PATCH.
        /// </summary>
        public static string Patch(string uri, NameValueCollection pairs)
        {
            byte[] resposebytes;
            using (var client = new WebClient())
            {
                resposebytes = client.UploadValues(uri, "PATCH", pairs);
            }

            return Encoding.UTF8.GetString(resposebytes);
        }

        /// <summary>
        /// Each value of a multi-valued key becomes its own pair, with keys and values
        /// percent-encoded. For example, key "q" with values "a b" and "c" yields
        /// "q=a%20b&amp;q=c"; an empty collection yields an empty string.
        /// </summary>
        public static string ToQuery(this NameValueCollection nvc)
        {
            var sb = new StringBuilder();

            var first = true;

            foreach (string key in nvc.AllKeys)
            {
                foreach (var value in nvc.GetValues(key))
                {
                    if (!first)
                    {
                        sb.Append("&");
                    }

                    sb.AppendFormat("{0}={1}", Uri.EscapeDataString(key), Uri.EscapeDataString(value));

                    first = false;
                }
            }

            return sb.ToString();
        }
    }
}
