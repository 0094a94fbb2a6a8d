// Stand-in for Xbim.Common.Model (Xbim.Essentials): reading the schema names a STEP (IFC) file
// declares in its header, FILE_SCHEMA(('IFC4')), as the toolkit does before opening a model.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Xbim.Common.Model
{
    public class StepModel
    {
        /// <summary>The schema names of the file's FILE_SCHEMA header entity (empty when it has none).</summary>
        public static IList<string> GetStepFileSchemaVersion(Stream stream)
        {
            var header = new StringBuilder();
            using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, leaveOpen: true))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    header.AppendLine(line);
                    if (line.Contains("ENDSEC;"))
                        break;
                }
            }

            var result = new List<string>();
            var schema = Regex.Match(header.ToString(), @"FILE_SCHEMA\s*\(\s*\((?<names>[^)]*)\)", RegexOptions.IgnoreCase);
            if (!schema.Success)
                return result;
            foreach (Match name in Regex.Matches(schema.Groups["names"].Value, @"'(?<name>[^']*)'"))
                result.Add(name.Groups["name"].Value.Trim());
            return result;
        }
    }
}
