using System.Linq;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Checks on names given to databases by administrators.
    /// </summary>
    internal static class DatabaseNameExtensions
    {
        /// <summary>
        /// True when the string holds any white-space character (space, tab, line break, ...).
        /// </summary>
        public static bool IsContainWhiteSpace(this string value)
        {
            return value != null && value.Any(char.IsWhiteSpace);
        }
    }
}
