/*
 * Parses key–value text into a dictionary, one pair per line, with each line split on
 * ColumnDelimiter. A repeated key gets a numbered suffix instead of overwriting the earlier entry.
 * If a value already stored under that key or one of its suffixed forms contains the new value,
 * the line is dropped instead.
 */
using System.Collections.Generic;


namespace Welletec.Pilot.Common
{
    public class CsvToDictionaryConverter : ICsvToDictionaryConverter
    {
        public Dictionary<string, string> ParseCsvSync(string csvString)
        {
            var dict = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(csvString)) return dict;

            // Lines are split on '\n' only; the trailing '\r' of CRLF input is trimmed off the
            // value below.
            var parameters = csvString.Split('\n');
            foreach (var parameter in parameters)
            {
                var param = parameter.Split(ColumnDelimiter);
                // A line with fewer or more than two cells is skipped, as is a line with an empty
                // key; a value that holds the delimiter also yields more than two cells.
                if (param.Length != 2 
                    || string.IsNullOrEmpty(param[0]))
                {
                    continue;
                }

                var duplicationNumber = 1;
                var headerRoot = param[0] = param[0].Trim(new[] { '"' });
                var valueRoot = param[1].Trim(new char[] { '"', '\r' });
                // Example: "Size,10" then "Size,20" store Size=10 and "Size (2)"=20. A third
                // "Size,10" is dropped because Size's value contains "10". The check is a
                // substring match, so "Size,1" would be dropped as well.
                while (dict.ContainsKey(param[0]))
                {
                    if (dict[param[0]].Contains(valueRoot))
                    {
                        param[0] = null;
                        break;
                    }

                    duplicationNumber++;
                    param[0] = $"{headerRoot} ({duplicationNumber})";
                }

                var key = param[0];
                if (string.IsNullOrEmpty(key))
                {
                    continue;
                }

                // Quotes are trimmed from the key before the duplicate lookup above, so quoted and
                // unquoted keys compare equal.
                dict.Add(key.Trim(new [] {'"'}) , valueRoot);
            }

            return dict;
        }

        public ICsvToDictionaryConverter WithColumnDelimiter(char delimiter)
        {
            ColumnDelimiter = delimiter;
            return this;
        }

        public char ColumnDelimiter { get; set; } = ',';
        public bool IsEscapingValues { get; set; } = false;
    }
}
