using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.VisualElements.Controls.Markdown
{
    /// <summary>
    /// Turns a link in the application's own scheme (piloturi://...?params) into the navigate form
    /// the application is started with (piloturi://navigate?params), as the server's links do.
    /// </summary>
    public static class PilotUriWithParamsToNavigateConverter
    {
        public static bool TryConvertPilotUri(string url, out string navigateUri)
        {
            navigateUri = null;
            if (string.IsNullOrEmpty(url) || !url.StartsWith(Protocols.PILOT_URI_PROTOCOL, StringComparison.OrdinalIgnoreCase))
                return false;

            var queryStart = url.IndexOf('?');
            navigateUri = Protocols.PILOT_URI_NAVIGATE_PROTOCOL + (queryStart < 0 ? string.Empty : url.Substring(queryStart));
            return true;
        }
    }
}
