/*
 * Puts links to server objects onto the clipboard or into a caller's DataObject, in three formats
 * at once. These are a custom format named after IDataObject plus "_Copy" holding the id (and the
 * revision where given), plain text with the URL, and CF_HTML with an anchor. URLs are built by
 * GetServerUrl from the connection Uri's host, port and scheme, then "/url?" and query parameters
 * are appended. FillLinks and MakeLink add the text and HTML forms shared by every public method.
 */
using System;
using System.Collections;
using System.Text;
using System.Windows;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Tools
{
    internal static class UriHelper
    {
        private const string COPY_COMMAND_POSTFIX = "_Copy";

        private static string CopiedDataTypeName
        {
            get
            {
                // Readers of this custom format must build the same name, the full type name of
                // IDataObject followed by "_Copy".
                return typeof(Welletec.Pilot.SDK.IDataObject).FullName + COPY_COMMAND_POSTFIX;
            }
        }

        private static string GetObjectUriLink(Guid objectId, Uri connectionString)
        {
            var server = GetServerUrl(connectionString);
            return $"{server}/url?id={objectId}";
        }

        public static void SetUriForDataObject(Guid objectId, Uri connectionString, DataObject data)
        {
            var stringObjectId = objectId.ToString();
            // The id is stored as a string inside an ArrayList, and the node and version variants
            // append the revision as a second element.
            data.SetData(CopiedDataTypeName, new ArrayList() { stringObjectId });

            var link = GetObjectUriLink(objectId, connectionString);
            FillLinks(data, link);
        }

        public static void CopyObjectUriToClipboard(Guid objectId, Uri connectionString)
        {
            var dataObject = new DataObject();
            var stringObjectId = objectId.ToString();
            dataObject.SetData(CopiedDataTypeName, new ArrayList() { stringObjectId });

            var link = GetObjectUriLink(objectId, connectionString);
            FillLinks(dataObject, link);

            ClipboardHandler.SetDataObject(dataObject);
        }

        public static void CopyNodeIdUri(IfcNodeId? nodeId, DateTime? revision, Uri connectionString)
        {
            // Nothing is copied when either the node id or the revision is missing.
            if (nodeId == null || revision == null)
                return;

            var stringObjectId = nodeId.ToString();
            var dataObject = new DataObject();
            dataObject.SetData(CopiedDataTypeName, new ArrayList() { stringObjectId, revision.Value });

            var server = GetServerUrl(connectionString);
            // The query carries the model part id, the node id, the revision as DateTime ticks,
            // and mode=Isolate.
            var link = server + "/url?"
                + string.Format("{0}={1}", "id", nodeId.Value.ModelPartId)
                + string.Format("&{0}={1}", "nodeid", nodeId.Value.NodeId)
                + string.Format("&{0}={1}", "version", revision.Value.Ticks)
                + "&mode=Isolate";

            FillLinks(dataObject, link);

            ClipboardHandler.SetDataObject(dataObject);
        }

        public static void CopyVersionIdUri(Guid partId, DateTime revision, Uri connectionString)
        {
            var stringObjectId = partId.ToString();
            var dataObject = new DataObject();
            dataObject.SetData(CopiedDataTypeName, new ArrayList() { stringObjectId, revision });

            var server = GetServerUrl(connectionString);
            // Like the node link but without nodeid or mode, so it points at the part as of one
            // revision.
            var link = server + "/url?" + "id=" + stringObjectId
                + string.Format("&{0}={1}", "version", revision.Ticks);
            FillLinks(dataObject, link);

            ClipboardHandler.SetDataObject(dataObject);
        }

        private static void FillLinks(DataObject data, string link)
        {
            var html = MakeLink(link);
            // Both formats are set with autoConvert true, so WPF may also offer them under
            // compatible format names.
            data.SetData(DataFormats.Text, link, true);
            data.SetData(DataFormats.Html, html, true);
        }

        private static string MakeLink(string target)
        {
            const string HTML_CONTENT_START = "<html><body>\r\n<!--StartFragment-->";
            const string HTML_CONTENT_END = "<!--EndFragment-->\r\n</body>\r\n</html>";

            var fragmentLink = "<a href=\"" + target + "\">" + target + "</a>";

            // The header has a fixed length because each offset is padded to eight digits:
            // 13+20+18+24+22+23 characters make 120, so the HTML starts at offset 120. The other
            // offsets are character counts of the strings appended below.
            int startHtml = 120;
            int startFragment = startHtml + HTML_CONTENT_START.Length;
            int endFragment = startFragment + fragmentLink.Length;
            int endHtml = endFragment + HTML_CONTENT_END.Length;

            var builder = new StringBuilder();
            builder.AppendFormat("Version:0.9\r\n");
            builder.AppendFormat("StartHTML:{0:00000000}\r\n", startHtml);
            builder.AppendFormat("EndHTML:{0:00000000}\r\n", endHtml);
            builder.AppendFormat("StartFragment:{0:00000000}\r\n", startFragment);
            builder.AppendFormat("EndFragment:{0:00000000}\r\n", endFragment);
            builder.AppendFormat("SourceURL:{0}\r\n", "about:blank");
            builder.Append(HTML_CONTENT_START).Append(fragmentLink).Append(HTML_CONTENT_END);

            return builder.ToString();
        }

        private static string GetServerUrl(Uri connectionString)
        {
            var uri = connectionString;
            // Any scheme other than https becomes http. The path, query and user info of the
            // connection Uri are dropped.
            var scheme = uri.Scheme == Uri.UriSchemeHttps ? Uri.UriSchemeHttps : Uri.UriSchemeHttp;
            var builder = new UriBuilder
            {
                Host = uri.Host,
                Scheme = scheme,
                Port = uri.Port
            };

            // AbsoluteUri ends with "/" when the path is empty, and that slash is trimmed so
            // callers can append "/url?" directly.
            return builder.Uri.AbsoluteUri.TrimEnd('/');
        }
    }
}
