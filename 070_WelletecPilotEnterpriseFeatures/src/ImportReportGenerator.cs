/*
 * Builds a self-contained HTML page that summarises a project import. The page has a header with
 * the generation time and project name, a table of change counters, and a table with one row per
 * item. GenerateHtmlReport assembles the page in one interpolated string and calls the private
 * helpers for four things: the CSS class of each counter, an optional no-changes row, the detail
 * rows, and an embedded script that the detail rows call to open objects through piloturi links.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using Welletec.Pilot.Client.Properties;

namespace Welletec.Pilot.EnterpriseFeatures
{
    internal static class ImportReportGenerator
    {
        public static string GenerateHtmlReport(ClientCore.ImportReport report)
        {
            // The CSS braces are doubled because this is an interpolated string, where a single
            // brace would start an interpolation hole. The timestamp is DateTime.Now at the moment
            // the page is built, formatted as day.month.year hours:minutes:seconds. The project
            // name and the item texts are HTML-encoded, while the label strings from the report
            // are inserted as they are. Each counter row calls StatsOrGray twice so that its label
            // and its value share one colour.
            return $@"
<!DOCTYPE html>
<html>
<head>
    <title>{report.ReportTitleString}</title>
    <meta http-equiv='Content-Type' content='text/html; charset=utf-8'/>
    <style>
        .header {{
            font: normal 24px 'Segoe UI Light';
            color: #000;
            padding-left: 2px;
            margin-bottom: 5px;
        }}
        .subheader {{
            font: normal 24px 'Segoe UI Light';
            color: #6677BD;
            padding-left: 2px;
            margin-bottom: 20px;
        }}
        .import-time-label {{
            font: normal 13px 'Segoe UI';
            color: #000;
            padding: 2px 0;
            margin-bottom: 14px;
        }}
        .stats-label {{
            font: normal 13px 'Segoe UI';
            color: #000;
            padding: 2px 0;
            width: 500px;
        }}
        .stats-value {{
            font: normal 13px 'Segoe UI';
            color: #000;
            padding: 2px 0;
        }}
        .grey-label {{
            font: normal 13px 'Segoe UI';
            color: #808080;
            padding: 2px 0;
            width: 500px;
        }}
        .grey-value {{
            font: normal 13px 'Segoe UI';
            color: #808080;
            padding: 2px 0;
        }}
        .change-badge {{
            text-align: right;
            margin: 1px 0 2px;
            line-height: 1.2;
            padding: 2px 5px;
            display: inline-block;
            color: white;
            font: normal 13px 'Segoe UI';
            width: 100%;
        }}
        .item-name {{
            font: normal 13px 'Segoe UI';
            color: #000;
            margin: 2px 0;
        }}
        .item-type {{
            font: normal 12px 'Segoe UI';
            color: #808080;
            margin: 2px 0;
        }}
        .clickable-row {{
            cursor: pointer;
        }}
        .divider {{
            height: 1px;
            background: #6677BD;
            margin: 10px 0;
        }}
        body {{
            background: #FFF;
            margin: 10px;
            font-family: 'Segoe UI';
        }}
        .stats-table {{
            width: 100%;
            border-collapse: collapse;
            margin: 10px 0;
        }}
        .detail-table {{
            width: 100%;
            border-collapse: collapse;
        }}
    </style>
    <script>
        {GetNavigationScript()}
    </script>
</head>
<body>
    <div class='import-time-label'>
        {report.ImportTimeString}: {DateTime.Now:dd.MM.yyyy HH:mm:ss}
    </div>
    
    <div class='subheader'>
        {WebUtility.HtmlEncode(report.ProjectName)}
    </div>
    
    <div class='header'>{report.OverviewOfChangesString}</div>
    <div class='divider'></div>
    
    <table class='stats-table'>
        <tr>
            <td class='{StatsOrGray(report.DocumentsAdded)}-label'>{report.DocumentsAddedString}</td>
            <td class='{StatsOrGray(report.DocumentsAdded)}-value'>{report.DocumentsAddedFormattedString}</td>
        </tr>
        <tr>
            <td class='{StatsOrGray(report.DocumentsWithAnnotationsChanged)}-label'>{report.DocumentsWithAnnotationsChangedString}</td>
            <td class='{StatsOrGray(report.DocumentsWithAnnotationsChanged)}-value'>{report.DocumentsWithAnnotationsChanged}</td>
        </tr>
        <tr>
            <td class='{StatsOrGray(report.DocumentsDeleted)}-label'>{report.DocumentsDeletedString}</td>
            <td class='{StatsOrGray(report.DocumentsDeleted)}-value'>{report.DocumentsDeleted}</td>
        </tr>
        <tr>
            <td class='{StatsOrGray(report.DocumentsWithAttributesChanged)}-label'>{report.DocumentsWithAttributesChangedString}</td>
            <td class='{StatsOrGray(report.DocumentsWithAttributesChanged)}-value'>{report.DocumentsWithAttributesChanged}</td>
        </tr>
        <tr>
            <td class='{StatsOrGray(report.DocumentsWithContentChanged)}-label'>{report.DocumentsWithContentChangedString}</td>
            <td class='{StatsOrGray(report.DocumentsWithContentChanged)}-value'>{report.DocumentWithContentChangedFormattedString}</td>
        </tr>
        <tr>
            <td class='{StatsOrGray(report.SourceFilesAdded)}-label'>{report.SourceFilesAddedString}</td>
            <td class='{StatsOrGray(report.SourceFilesAdded)}-value'>{report.SourceFilesAdded}</td>
        </tr>
        <tr>
            <td class='{StatsOrGray(report.SourceFilesChanged)}-label'>{report.SourceFilesChangedString}</td>
            <td class='{StatsOrGray(report.SourceFilesChanged)}-value'>{report.SourceFilesChanged}</td>
        </tr>
        <tr>
            <td class='{StatsOrGray(report.ShortcutAdded)}-label'>{report.ShortcutAddedString}</td>
            <td class='{StatsOrGray(report.ShortcutAdded)}-value'>{report.ShortcutAdded}</td>
        </tr>
        {GetNoChangesString(report)}
    </table>
    
    <div class='header'>{report.DetailizationString}</div>
    <div class='divider'></div>
    
    <table class='detail-table'>
        {GenerateDetailRows(report.Items)}
    </table>
</body>
</html>";
        }

        /// <summary>
        /// Returns only the prefix of a CSS class name, and the caller appends -label or -value. A
        /// count of 3 gives stats-label, which is black text; a count of 0, or any negative count,
        /// gives grey-label, which is grey text.
        /// </summary>
        private static string StatsOrGray(int count)
        {
            return count > 0 ? "stats" : "grey";
        }

        /// <summary>
        /// Adds one grey row under the counters only when the report has no detail items, and
        /// otherwise adds nothing. The counters are not consulted, so this row depends on Items
        /// alone. Items must not be null, because Any throws on a null source.
        /// </summary>
        private static string GetNoChangesString(ClientCore.ImportReport report)
        {
            if (report.Items.Any())
            {
                return string.Empty;
            }
            
            return $@"
        <tr>
            <td class='grey-label'>{report.NoChangesString}</td>
        </tr>";
        }

        private static string GenerateDetailRows(System.Collections.Generic.IList<ClientCore.ImportReportItem> items)
        {
            var sb = new StringBuilder();
            foreach (var item in items)
            {
                // Each Changes entry becomes one badge: its encoded Key is the visible text and
                // its encoded Value goes into the inline background style, so the value is used as
                // a CSS colour. A null key or value gives empty text or no background. The badges
                // are joined with no separator, and because each is inline-block at full width
                // they stack down the first column.
                var badges = string.Join("", item.Changes.Select(c => 
                    $"<div class='change-badge' style='background:{WebUtility.HtmlEncode(c.Value?.ToString())}'>{WebUtility.HtmlEncode(c.Key?.ToString())}</div>"));
                
                var clickHandler = !item.IsDeleted ? 
                    $"onclick=\"ASPx.xr_NavigateUrl('piloturi://{item.Id}', '')\"" : "";

                // The row class matches the handler: non-deleted rows get clickable-row and a
                // pointer cursor, while deleted rows get an empty class and do nothing when
                // clicked.
                sb.Append($@"
        <tr class='{(item.IsDeleted ? "" : "clickable-row")}' {clickHandler}>
            <td style='width: 180px; vertical-align: top; padding-right: 10px;'>
                {badges}
            </td>
            <td style='padding-left: 10px;'>
                <div class='item-name'>{WebUtility.HtmlEncode(item.Name)}</div>
                <div class='item-type'>{WebUtility.HtmlEncode(item.TypeName)}</div>
            </td>
        </tr>");
            }
            // An empty item list produces an empty string, which leaves the detail table with no
            // rows.
            return sb.ToString();
        }

        /// <summary>
        /// Supplies the window.ASPx.xr_NavigateUrl function that the detail rows call. Internet
        /// Explorer, detected by msie in the user agent, navigates by adding a temporary anchor,
        /// clicking it and removing it again. Other browsers assign location.href when no target is
        /// given, or open a new window with its opener cleared when a target is given. The rows
        /// pass an empty target, so navigation stays in the current page.
        /// </summary>
        private static string GetNavigationScript()
        {
            return @"
        window.ASPx = {
            xr_NavigateUrl: function(url, target) {
                if (navigator.userAgent.toLowerCase().indexOf('msie') > -1) 
                    xr_NavigateUrlForIE(url, target);
                else 
                    xr_NavigateUrlForNonIE(url, target);
            }
        };

        function xr_NavigateUrlForIE(url, target) {
            var a = document.createElement('a');
            a.href = url;
            if (target) {
                a.target = target;
                a.rel = 'noopener noreferrer';
            }
            document.body.appendChild(a);
            a.click();
            document.body.removeChild(a);
        }

        function xr_NavigateUrlForNonIE(url, target) {
            if (url.startsWith('javascript:')) {
                eval(url.substring(11));
            } else if (target) {
                openInNewWindow(url);
            } else {
                location.href = url;
            }
        }

        function openInNewWindow(url) {
            var w = window.open();
            w.opener = null;
            w.location = url;
        }";
        }
    }
}
