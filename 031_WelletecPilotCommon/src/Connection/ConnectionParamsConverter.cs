using log4net;

namespace Welletec.Pilot.Common.Connection
{
    public class ConnectionParamsConverter
    {
        /// <summary>
        /// The steps chain through result. Version 1 runs both steps (1 to 2 to 3) and returns
        /// true, version 2 runs only the second, and version 3 or above runs neither and returns
        /// false.
        /// </summary>
        public static bool Convert(ConnectionParams @params, int version)
        {
            var result = version;
            if (version <= 1)
            {
                ConvertFrom1To2Version(@params, out result);
            }

            if (result == 2)
                ConvertFrom2To3Version(@params, out result);

            return result != version;
        }

        public static ConnectionParams ConvertFrom1To2Version(ConnectionParams oldParams, out int newVersion)
        {
            // This is the same object as the input, so the caller's instance is changed rather
            // than copied.
            var newParams = oldParams;
            var url = oldParams.Url();
            var port = url.Port;
            if (!ConnectionValidator.DefaultPortSpecified(oldParams.Server))
            {
                if (url.Port == 80) port = 5545;
                if (url.Port == 443) port = 5548;
            }

            // A bare root path is dropped to avoid a trailing slash; the query and fragment of the
            // URL are not carried over.
            var localPath = url.LocalPath == "/" ? "" : url.LocalPath;
            var newserver =
                $"{url.Scheme}://{url.Host}:{port}{localPath}";

            newParams.Server = newserver;
            newVersion = 2;
            return newParams;
        }

        public static ConnectionParams ConvertFrom2To3Version(ConnectionParams @params, out int newVersion)
        {
            // Only the first two '@'-separated parts are used, so a@b becomes b\a and anything
            // after a second '@' is dropped.
            if (@params.UserName.Contains("@"))
            {
                var user = @params.UserName.Split('@');
                var domain = user[1];
                var userName = user[0];
                @params.UserName = $"{domain}\\{userName}";
            }
            newVersion = 3;
            return @params;
        }
    }
}
