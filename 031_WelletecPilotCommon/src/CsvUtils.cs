namespace Welletec.Pilot.Common
{
    public static class CsvUtils
    {
        /// <summary>
        /// Quotes a value the RFC 4180 way: the value is wrapped in double quotes and quotes
        /// inside it are doubled, so delimiters and line breaks inside it stay in the cell. Null
        /// gives an empty quoted cell.
        /// </summary>
        public static string ConvertToCsvCell(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Replaces line breaks with spaces, so an unquoted value cannot split its row. Null gives
        /// an empty string.
        /// </summary>
        public static string TrimNewLine(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            return value.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
        }
    }
}
