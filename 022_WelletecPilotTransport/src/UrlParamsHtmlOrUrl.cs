/*
 * Two plain data holders: UrlParams holds an id, a nullable version and an application string, and
 * HtmlOrUrl holds a Uri and Html.
 */
using System;

namespace Welletec.Pilot.Transport
{
    public class UrlParams
    {
        public Guid Id { get; set; }
        public long? Version { get; set; }
        public string Application { get; set; }
    }

    public class HtmlOrUrl
    {
        /// <summary>
        /// Only the constructor sets this, and Html stays null until assigned.
        /// </summary>
        public Uri Uri {get;private set;}
        public string Html { get; set; }

        public HtmlOrUrl(Uri uri)
        {
            Uri = uri;
        }
    }
}
