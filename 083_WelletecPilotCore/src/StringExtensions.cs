using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Welletec.Pilot.Core
{
    public static class StringExtensions
    {
        /// <summary>
        /// A file name (a relative path) that none of the names already assigned has, compared
        /// without case as file systems do: the name itself when free, else the first free
        /// "name (2).ext", "name (3).ext", ... (the extension kept last, as ResolveName numbers
        /// names in conflict).
        /// </summary>
        public static string ResolveFileName(this string fileName, IDictionary<Guid, string> assignedNames)
        {
            var existingNames = new HashSet<string>(assignedNames.Values.Where(x => x != null), StringComparer.OrdinalIgnoreCase);
            if (!existingNames.Contains(fileName))
                return fileName;

            var extension = Path.GetExtension(fileName);
            var stem = fileName.Substring(0, fileName.Length - extension.Length);
            var index = 2;
            string name;
            do
            {
                name = $"{stem} ({index++}){extension}";
            } while (existingNames.Contains(name));
            return name;
        }
    }
}
