namespace Welletec.Pilot.Core
{
    public static class StringQuotesExtensions
    {
        /// <summary>
        /// The text without the double quotes around it, e.g. "\"No.\"" gives "No."; quotes inside
        /// are kept and null stays null.
        /// </summary>
        public static string TrimQuotes(this string value)
        {
            return value?.Trim('"');
        }
    }
}
