using System.Collections.Generic;

namespace Welletec.Pilot.Core
{
    public static class NameResolveExtensions
    {
        /// <summary>
        /// A name for a new item that none of the existing ones has: the desired name itself when
        /// free, else the first free "name (2)", "name (3)", ... (the drive's form for a name in
        /// conflict).
        /// </summary>
        public static string ResolveName(this string desiredName, ISet<string> existingNames)
        {
            if (!existingNames.Contains(desiredName))
                return desiredName;

            var index = 2;
            string name;
            do
            {
                name = $"{desiredName} ({index++})";
            } while (existingNames.Contains(name));
            return name;
        }
    }
}
