using System;

namespace Welletec.Pilot.Common.Utils
{
    /// <summary>
    /// The client version given on the command line ("-version"), which this process reports in
    /// place of its own; null when none was given.
    /// </summary>
    public static class ClientVersionExtension
    {
        private static Version _fakeVersion;

        public static void SaveFakeVersion(Version version)
        {
            _fakeVersion = version;
        }

        public static Version GetFakeVersion()
        {
            return _fakeVersion;
        }
    }
}
