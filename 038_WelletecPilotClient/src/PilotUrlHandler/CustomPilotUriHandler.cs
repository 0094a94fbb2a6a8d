using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Welletec.Pilot.Client.PilotUrlHandler
{
    /// <summary>
    /// Обработчик пользовательских url-ов
    /// </summary>
    class CustomPilotUriHandler
    {
        public static Regex Regex = new Regex(@"piloturi://[A-Z|0-9]", RegexOptions.IgnoreCase);

        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(CustomPilotUriHandler));

        public static bool IsCustomUriCommand(string[] args)
        {
            try
            {
                // A null array or a null element throws inside the lambda; the exception is logged
                // and the method returns false.
                return args.FirstOrDefault(a => a.Contains("piloturi://")) != null;
            }
            catch (Exception ex)
            {
                Logger.Error($"{nameof(IsCustomUriCommand)}()", ex);
            }
            return false;
        }

        public static bool IsHttpUriCommand(string url)
        {
            if (String.IsNullOrEmpty(url))
            {
                return false;
            }

            // Only absolute URLs with an http or https scheme pass, so relative paths and other
            // schemes such as piloturi return false.
            var isCorrect = Uri.TryCreate(url, UriKind.Absolute, out var parsedUrl) && (parsedUrl.Scheme == Uri.UriSchemeHttp || parsedUrl.Scheme == Uri.UriSchemeHttps);

            return isCorrect;
        }

        public static bool IsHttpUriCommand(string[] args)
        {
            return args.Any(s => IsHttpUriCommand(s));
        }

        public static NavigationTarget GetNavigationTargetFromUri(string[] args)
        {
            try
            {
                // args holds the object id, the version and an optional annotation id. Example:
                // {guid, "", ""} gives version -1 and annotation Guid.Empty. A malformed guid or
                // number throws, and the method returns null so callers can use their fallback.
                var annotationId = args.Length > 2 && !string.IsNullOrEmpty(args[2])
                    ? Guid.Parse(args[2])
                    : Guid.Empty;

                return new NavigationTarget(Guid.Parse(args[0]),
                    !string.IsNullOrEmpty(args[1]) ? long.Parse(args[1]) : -1, annotationId);
            }
            catch (Exception)
            {

            }
            return null;
        }

        public static string[] GetPilotUriArgs(string uri)
        {
            string[] result = Regex.Split(uri, "/");
            if (result.Length >= 5)
                return new string[] { result[2], result[3], result[4] };

            if (result.Length >= 4)
                return new string[] { result[2], result[3] };

            return new string[] { result[2], "-1" };
        }

        public static string GetParamFromUri(string uri)
        {
            return (GetNavigationTargetFromUri(GetPilotUriArgs(uri)) ?? NavigationTarget.NewDocumentsExplorer).ToUriString();
        }

        public static string GetParamFromHttpUri(string uri)
        {
            return (GetNavigationTargetFromHttpUri(GetHttpUriArgs(uri)) ?? NavigationTarget.NewDocumentsExplorer).ToUriString();
        }

        public static string[] GetHttpUriArgs(string url)
        {
            var args = new System.Collections.Generic.List<string>();
            // A URL that cannot be parsed yields an empty array, which
            // GetNavigationTargetFromHttpUri maps to NewDocumentsExplorer because it requires
            // exactly three args.
            if (Uri.TryCreate(url, UriKind.Absolute, out var parsedUrl))
            {
                //args > { objectId, versionPosition, AnnotationGuid }
                var objectId = System.Web.HttpUtility.ParseQueryString(parsedUrl.Query).Get("id");
                args.Add(objectId);

                // A missing v becomes "-1" and a missing a becomes the empty-guid string, so a
                // parsed URL always gives three args.
                var objectVersion = System.Web.HttpUtility.ParseQueryString(parsedUrl.Query).Get("v");
                args.Add(objectVersion ?? "-1");

                var annotationId = System.Web.HttpUtility.ParseQueryString(parsedUrl.Query).Get("a");
                args.Add(annotationId ?? Guid.Empty.ToString());
            }

            return args.ToArray();
        }

        public static NavigationTarget GetNavigationTargetFromHttpUri(string[] args)
        {
            if (args.Length != 3)
            {
                return NavigationTarget.NewDocumentsExplorer;
            }

            if(String.IsNullOrEmpty(args[0]))
            {
                return NavigationTarget.NewDocumentsExplorer;
            }
            if(!Guid.TryParse(args[0], out var objectId))
            {
                return NavigationTarget.NewDocumentsExplorer;
            }

            // A failed parse leaves version 0 and annotation Guid.Empty; only the object id has to
            // be valid.
            Int64.TryParse(args[1], out var objectVersion);
            Guid.TryParse(args[2], out var annotationId);

            if (args.Length == 3)
            {
                return new NavigationTarget(objectId, objectVersion, annotationId);
            }

            return NavigationTarget.NewDocumentsExplorer;
        }
    }
}
