using System.IO;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Writes rows of cells as delimiter-separated lines.
    /// </summary>
    public interface ICsvExporter
    {
        void WriteCsvLineSync(StreamWriter writer, params string[] records);
        ICsvExporter WithColumnDelimiter(char delimiter);
        ICsvExporter WithValueEscaping(bool flag);
        char ColumnDelimiter { get; set; }
        bool IsEscapingValues { get; set; }
    }
}
