/*
 * Writes one CSV line per call to a StreamWriter the caller supplies, joining the values with a
 * configurable delimiter. The fluent With... methods change this instance and return it. Settings
 * must therefore be chosen before writing, and they then apply to every later line.
 */
using System;
using System.IO;
using System.Linq;


namespace Welletec.Pilot.Common
{
    public class CsvExporter : ICsvExporter
    {
        public void WriteCsvLineSync(StreamWriter writer, params string[] records)
        {
            try
            {
                // Each value goes through CsvUtils.ConvertToCsvCell when escaping is on, otherwise
                // only through CsvUtils.TrimNewLine. Example: with delimiter ';' and values
                // "a","b" the line written is a;b.
                writer.WriteLine(string.Join(ColumnDelimiter.ToString(),
                    records.Select(x => IsEscapingValues ? CsvUtils.ConvertToCsvCell(x) : CsvUtils.TrimNewLine(x))));
            }
            catch (Exception e)
            {
                // The exception is printed to the console and rethrown unchanged, so the caller
                // still sees the failure.
                Console.WriteLine(e);
                throw;
            }
        }

        public ICsvExporter WithColumnDelimiter(char delimiter)
        {
            ColumnDelimiter = delimiter;
            return this;
        }

        public ICsvExporter WithValueEscaping(bool flag)
        {
            IsEscapingValues = flag;
            return this;
        }

        public char ColumnDelimiter { get; set; } = ',';
        public bool IsEscapingValues { get; set; } = false;
    }
}
