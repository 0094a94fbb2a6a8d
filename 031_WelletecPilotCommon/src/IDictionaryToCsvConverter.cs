/*
 * Declares a converter from a string dictionary to CSV text. It is configured either through the
 * chaining With methods, which return a converter, or through the settable delimiter, escaping and
 * empty-value properties.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Writes a dictionary as "key,value" lines.
    /// </summary>
    public interface IDictionaryToCsvConverter
    {
        string ParseDictionarySync(IReadOnlyDictionary<string, string> parameters);
        IDictionaryToCsvConverter WithColumnDelimiter(char delimiter);
        IDictionaryToCsvConverter WithEmptyValues();
        IDictionaryToCsvConverter WithEscapingValues();
        char ColumnDelimiter { get; set; }
        bool IsEscapingValues { get; set; }
        bool IsEmptyValuesSupported { get; set; }
    }
}
