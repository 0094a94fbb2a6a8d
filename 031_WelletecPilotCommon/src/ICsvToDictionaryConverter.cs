using System.Collections.Generic;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Reads "key,value" lines into a dictionary.
    /// </summary>
    public interface ICsvToDictionaryConverter
    {
        Dictionary<string, string> ParseCsvSync(string csvString);
        ICsvToDictionaryConverter WithColumnDelimiter(char delimiter);
        char ColumnDelimiter { get; set; }
        bool IsEscapingValues { get; set; }
    }
}
