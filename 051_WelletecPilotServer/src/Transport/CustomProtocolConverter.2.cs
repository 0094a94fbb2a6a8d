using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Transport
{
    public class CustomProtocolConverter
    {
        private static readonly string PILOT_URI = FormatProtocol("piloturi");
        private const string APP_PARAM = "app";
        private const string PILOT_URI_DESKTOP_CAPTION = "Desktop";
        private const string PILOT_URI_PROTOCOL_NAME = "piloturi";

        public static HtmlOrUrl GetUrls(string url, IEnumerable<IUrlHandler> handlers)
        {
            var urlParams = ExtractUrlParams(url);
            // The "app" parameter is removed even when its scheme is rejected, so it never reaches
            // the forwarded query.
            var app = urlParams[APP_PARAM];
            if (app != null)
            {
                urlParams.Remove(APP_PARAM);
                if (IsApplicationProtocolName(app))
                    return new HtmlOrUrl { Url = GetHandlerUrl(FormatProtocol(app), urlParams) };
            }

            if (!handlers.Any())
                return new HtmlOrUrl { Url = GetHandlerUrl(PILOT_URI, urlParams) };

            // The built-in Desktop entry always comes first, followed by the supplied handlers in
            // their given order.
            var allUrlHandlers = new List<IUrlHandler>
            {
                new Core.UrlHandler { Name = PILOT_URI_DESKTOP_CAPTION, Uri = PILOT_URI },
            };
            foreach (var handler in handlers)
            {
                allUrlHandlers.Add(handler);
            }

            return new HtmlOrUrl { Html = BuildHtml(allUrlHandlers, urlParams) };
        }

        private static string FormatProtocol(string protocolName)
        {
            return protocolName + "://navigate";
        }

        private static bool IsApplicationProtocolName(string protocolName)
        {
            // Accepts only syntactically valid scheme names and excludes the script and data
            // schemes, which would run content in the browser instead of opening an application.
            return Uri.CheckSchemeName(protocolName) &&
                   !string.Equals(protocolName, "javascript", StringComparison.OrdinalIgnoreCase) &&
                   !string.Equals(protocolName, "vbscript", StringComparison.OrdinalIgnoreCase) &&
                   !string.Equals(protocolName, "data", StringComparison.OrdinalIgnoreCase);
        }

        private static string BuildHtml(IEnumerable<IUrlHandler> handlers, NameValueCollection urlParams)
        {
            var bodyBuilder = new StringBuilder();
            foreach (var handler in handlers)
            {
                var url = GetHandlerUrl(handler.Uri, urlParams);
                bodyBuilder.AppendLine($"<p><a href=\"{url}\">{handler.Name}</a></p>");
            }

            var documentBuilder = new StringBuilder();
            documentBuilder.AppendLine("<html>");
            documentBuilder.AppendLine("<header></header>");
            documentBuilder.AppendLine("<body>");
            documentBuilder.AppendLine("<div>");
            documentBuilder.Append(bodyBuilder);
            documentBuilder.AppendLine("</div>");
            documentBuilder.AppendLine("</body>");
            documentBuilder.AppendLine("</html>");
            return documentBuilder.ToString();
        }

        private static string GetHandlerUrl(string handlerRpcUrl, NameValueCollection urlParams)
        {
            // The collection from ParseQueryString turns back into an encoded query string, so
            // "a=1&b=2" is forwarded unchanged.
            return $"{RemoveTrailingSlash(handlerRpcUrl)}?{urlParams}";
        }

        private static string RemoveTrailingSlash(string uriString)
        {
            return uriString.TrimEnd('/');
        }

        private static NameValueCollection ExtractUrlParams(string url)
        {
            // A path beginning with "/" is given a placeholder host so Uri can parse it; only its
            // query part is used afterwards.
            var uri = new System.Uri(url.StartsWith("/") ? $"http://dummy.com{url}" : url);
            return HttpUtility.ParseQueryString(uri.Query);
        }
    }
}
