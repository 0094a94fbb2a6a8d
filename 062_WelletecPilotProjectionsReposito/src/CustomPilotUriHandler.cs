using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Web;
using System.Text.RegularExpressions;
using Welletec.Pilot.ProjectionsRepository.Extensions;
using log4net;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class CustomPilotUriHandler
    {
        public static Regex Regex = new Regex(@"piloturi://[A-Z|0-9]", RegexOptions.IgnoreCase);

        private static readonly ILog Logger = LogManager.GetLogger(typeof(CustomPilotUriHandler));

        /// <summary>
        /// Each member's StringValue is the query key read from links. Members without an explicit
        /// number continue from 3, so NodeId is 4, Mode is 5 and DateTimeVersion is 6.
        /// </summary>
        public enum UriParameters
        {
            [StringValue("id")]
            Id = 1,
            [StringValue("v")]
            Version = 2,
            [StringValue("a")]
            AnnotationId = 3,
            [StringValue("nodeid")]
            NodeId,
            [StringValue("mode")]
            Mode,
            [StringValue("version")]
            DateTimeVersion
        }

        public static IEnumerable<UriParameters> ValidUriParameters => Enum.GetValues(typeof(UriParameters)).Cast<UriParameters>();

        /// <summary>
        /// A null array or a null element makes the lookup throw; the exception is logged and the
        /// method reports false.
        /// </summary>
        public static bool IsCustomUriCommand(string[] args)
        {
            try
            {
                return args.FirstOrDefault(a => a.Contains("piloturi://")) != null;
            }
            catch (Exception e)
            {
                Logger.Error("IsCustomUriCommand()", e);
            }
            return false;
        }

        public static bool IsUrlLikeUriCommand(string[] args)
        {
            try
            {
                return args.FirstOrDefault(a => a.Contains("piloturi://navigate")) != null;
            }
            catch (Exception e)
            {
                Logger.Error("IsUrlLikeUriCommand()", e);
            }
            return false;
        }

        public static bool IsHttpUriCommand(string url)
        {
            if (String.IsNullOrEmpty(url))
                return false;

            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        public static bool IsHttpUriCommand(string[] args)
        {
            return args.Any(s => IsHttpUriCommand(s));
        }

        /// <summary>
        /// Expects args[0] as a Guid and args[1] as an invariant-culture long, with an optional
        /// Guid at args[2]. An empty version becomes -1, and any parse failure or too-short array
        /// returns null instead of throwing.
        /// </summary>
        public static NavigationTarget GetNavigationTargetFromUri(string[] args)
        {
            try
            {
                var id = args.Length > 2 && !string.IsNullOrEmpty(args[2]) ? Guid.Parse(args[2]) : Guid.Empty;
                return new NavigationTarget(Guid.Parse(args[0]), !string.IsNullOrEmpty(args[1])
                    ? long.Parse(args[1], CultureInfo.InvariantCulture)
                    : -1, id);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static NavigationTarget GetNavigationTargetFromUrlLikeUri(string uri)
        {
            var r = GetHttpUriKeyValue(uri);
            if (!r.Any())
                return NavigationTarget.NewDocumentsExplorer;

            return new NavigationTarget(r);
        }

        public static string[] GetPilotUriArgs(string uri)
        {
            var parsedArgs = Regex.Split(uri, @"/");
            if (parsedArgs.Length >= 5)
                return new[] { parsedArgs[2], parsedArgs[3], parsedArgs[4] };
            return parsedArgs.Length >= 4
                ? new[] { parsedArgs[2], parsedArgs[3] }
                : new[] { parsedArgs[2], "-1" };
        }

        public static string GetParamFromUrlLikeUri(string uri)
        {
            var r = GetHttpUriKeyValue(uri);
            var target = r.Any() ? new NavigationTarget(r) : NavigationTarget.NewDocumentsExplorer;
            return target.ToUriString();
        }

        public static string GetParamFromUri(string uri)
        {
            var navTarget = GetNavigationTargetFromUri(GetPilotUriArgs(uri)) ?? NavigationTarget.NewDocumentsExplorer;
            return navTarget.ToUriString();
        }

        public static string GetParamFromHttpUri(string uri)
        {
            return GetParamFromUrlLikeUri(uri);
        }

        /// <summary>
        /// Returns an empty array for a url that is not absolute. Otherwise it returns exactly
        /// three entries: the id (null when absent), the version defaulting to "-1", and the
        /// annotation id defaulting to the text of Guid.Empty.
        /// </summary>
        public static string[] GetHttpUriArgs(string url)
        {
            List<string> returnValues = new List<string>();
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                var idText = HttpUtility.ParseQueryString(uri.Query).Get(UriParameters.Id.GetStringValue());
                returnValues.Add(idText);

                var versionText = HttpUtility.ParseQueryString(uri.Query).Get(UriParameters.Version.GetStringValue());
                returnValues.Add(versionText ?? "-1");

                var annotationIdText = HttpUtility.ParseQueryString(uri.Query).Get(UriParameters.AnnotationId.GetStringValue());
                returnValues.Add(annotationIdText ?? Guid.Empty.ToString());
            }
            return returnValues.ToArray();
        }

        /// <summary>
        /// Only keys named by UriParameters are copied, and absent ones are skipped, so
        /// ?id=G&amp;mode=m&amp;foo=1 yields {id: G, mode: m}. An unparseable url yields an empty
        /// map.
        /// </summary>
        public static Dictionary<string, string> GetHttpUriKeyValue(string url)
        {
            var dict = new Dictionary<string, string>();
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                var validParameters = ValidUriParameters;
                foreach (var validParameter in validParameters)
                {
                    var parameter = validParameter.GetStringValue();
                    if (parameter == null)
                        continue;
                    var v = HttpUtility.ParseQueryString(uri.Query).Get(parameter);
                    if (v != null)
                        dict.Add(parameter, v);
                }
            }
            return dict;
        }

        /// <summary>
        /// An array with other than three entries, or whose first entry is not a Guid, opens a new
        /// documents explorer. A failed version parse leaves 0 and a failed annotation parse leaves
        /// Guid.Empty, so only the id is required.
        /// </summary>
        public static NavigationTarget GetNavigationTargetFromHttpUri(string[] args)
        {
            if (args.Length != 3)
                return NavigationTarget.NewDocumentsExplorer;
            if (String.IsNullOrEmpty(args[0]))
                return NavigationTarget.NewDocumentsExplorer;

            Guid guid;
            if (!Guid.TryParse(args[0], out guid))
                return NavigationTarget.NewDocumentsExplorer;

            long version;
            long.TryParse(args[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out version);
            Guid annotationId;
            Guid.TryParse(args[2], out annotationId);

            return new NavigationTarget(guid, version, annotationId);
        }
    }
}
