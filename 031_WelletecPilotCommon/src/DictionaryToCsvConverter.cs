/*
 * Writes a string dictionary as key–value CSV text, one pair per line, each ending in
 * Environment.NewLine; this matches the layout CsvToDictionaryConverter reads. The fluent With...
 * methods change this instance and return it. WithEmptyValues and WithEscapingValues can only
 * switch their flag on.
 */
using System;
using System.Collections.Generic;
using System.Text;


namespace Welletec.Pilot.Common
{
    public class DictionaryToCsvConverter : IDictionaryToCsvConverter
    {
        public string ParseDictionarySync(IReadOnlyDictionary<string, string> parameters)
        {
            var sb = new StringBuilder();
            foreach (var keyValuePair in parameters)
            {
                if (string.IsNullOrEmpty(keyValuePair.Key))
                {
                    continue;
                }
                // Pairs with a null or empty value are dropped unless WithEmptyValues was called;
                // pairs with an empty key are always dropped, checked just above.
                if (!IsEmptyValuesSupported && string.IsNullOrEmpty(keyValuePair.Value))
                {
                    continue;
                }

                // Only the value can be escaped; keys are written as they are. Example with ';':
                // {"A":"1"} produces "A;1" followed by a newline.
                sb.AppendFormat("{0}" + ColumnDelimiter.ToString() + "{1}{2}",
                    keyValuePair.Key, 
                    IsEscapingValues ? CsvUtils.ConvertToCsvCell(keyValuePair.Value) : keyValuePair.Value, 
                    Environment.NewLine);
            }

            return sb.ToString();
        }

        public IDictionaryToCsvConverter WithColumnDelimiter(char delimiter)
        {
            ColumnDelimiter = delimiter;
            return this;
        }

        public IDictionaryToCsvConverter WithEmptyValues()
        {
            IsEmptyValuesSupported = true;
            return this;
        }

        public IDictionaryToCsvConverter WithEscapingValues()
        {
            IsEscapingValues = true;
            return this;
        }

        public char ColumnDelimiter { get; set; } = ',';
        public bool IsEscapingValues { get; set; } = false;
        public bool IsEmptyValuesSupported { get; set; } = false;
    }
}
