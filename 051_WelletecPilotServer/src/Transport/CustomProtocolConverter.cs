/*
 * Turns an incoming URL into either a redirect target for a custom-scheme desktop handler or a
 * small HTML page of links to several handlers. GetUrls parses the query and forwards it to the
 * app named by the app parameter when that name is an acceptable scheme. Failing that, it forwards
 * to the piloturi scheme alone when no handlers are supplied, and otherwise to a page listing
 * piloturi plus each handler. Every target ends in "://navigate" with the remaining query
 * appended.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Transport
{
    public class CustomProtocolConverter
    {
        private const string APP_PARAM = "app";
        private const string PILOT_URI_DESKTOP_CAPTION = "Desktop";
        private static readonly string PILOT_URI = FormatProtocol("piloturi");
        private const string PILOT_URI_PROTOCOL_NAME = "piloturi";
        
        public static HtmlOrUrl GetUrls(string url, IEnumerable<IUrlHandler> handlers)
        {
            var urlParams = ExtractUrlParams(url);
            // NameValueCollection returns null for a missing key, which skips the app branch.
            var appName = urlParams[APP_PARAM];

            // пробрасываем параметры только в нужное приложение
            if (appName != null)
            {
                // The app parameter is removed first so it is never forwarded to any handler, even
                // when the name is rejected below.
                urlParams.Remove(APP_PARAM);
                if (System.Uri.CheckSchemeName(appName) && !IsScriptScheme(appName))
                    return new HtmlOrUrl { Url = GetHandlerUrl(FormatProtocol(appName), urlParams) };
            }
            
            // никаких дополнительных приложений нет
            if (!handlers.Any())
                return new HtmlOrUrl { Url = GetHandlerUrl(PILOT_URI, urlParams) };
            
            // есть дополнительные приложения — показываем html
            var urlHandlers = new List<IUrlHandler> { new UrlHandler { Name = PILOT_URI_DESKTOP_CAPTION, Uri = PILOT_URI } };
            // The desktop piloturi entry is always listed first, followed by the supplied handlers
            // in their given order.
            foreach (var handler in handlers)
            {
                urlHandlers.Add(handler);
            }
            return new HtmlOrUrl { Html = BuildHtml(urlHandlers, urlParams) };
        }
        
        private static string FormatProtocol(string protocolName) => $"{protocolName}://navigate";
        
        private static bool IsScriptScheme(string scheme) =>
            new[] { "javascript", "vbscript", "data" }.Any(s => string.Equals(s, scheme, System.StringComparison.OrdinalIgnoreCase));
        
        private static string BuildHtml(IEnumerable<IUrlHandler> handlers, NameValueCollection urlParams)
        {
            var innerContent = new StringBuilder();
            foreach (var urlHandler in handlers)
            {
                // Both the link and the caption are HTML-encoded before insertion, so a query
                // separator "&" becomes "&amp;" inside href.
                var handlerUrl = WebUtility.HtmlEncode(GetHandlerUrl(urlHandler.Uri, urlParams));
                var handlerName = WebUtility.HtmlEncode(urlHandler.Name);
                innerContent.AppendLine($"<p><a href=\"{handlerUrl}\">{handlerName}</a></p>");
            }
            
            var htmlTitle = "<html>";
            var htmlHeader = "<header></header>";
            var htmlBodyOpen = "<body>";
            var htmlDivOpen = "<div>";
            var htmlDivClose = "</div>";
            var htmlBodyClose = "</body>";
            var htmlTitleClose = "</html>";
            var htmlBuilder = new StringBuilder();
            htmlBuilder.AppendLine(htmlTitle);
            htmlBuilder.AppendLine(htmlHeader);
            htmlBuilder.AppendLine(htmlBodyOpen);
            htmlBuilder.AppendLine(htmlDivOpen);
            htmlBuilder.Append(innerContent);
            htmlBuilder.AppendLine(htmlDivClose);
            htmlBuilder.AppendLine(htmlBodyClose);
            htmlBuilder.AppendLine(htmlTitleClose);
            return htmlBuilder.ToString();
        }
        
        private static string GetHandlerUrl(string handlerRpcUrl, NameValueCollection urlParams) => $"{RemoveTrailingSlash(handlerRpcUrl)}?{urlParams}";
        private static string RemoveTrailingSlash(string uriString) => uriString.TrimEnd('/');
        
        private static NameValueCollection ExtractUrlParams(string url)
        {
            // A path starting with '/' gets a placeholder host so Uri can parse it as absolute.
            // Only its Query is used afterwards.
            var safeUrl = url.StartsWith("/") ? "http://dummy.com" + url : url;
            var uri = new System.Uri(safeUrl);
            var urlParams = HttpUtility.ParseQueryString(uri.Query);
            return urlParams;
        }
    }
}
