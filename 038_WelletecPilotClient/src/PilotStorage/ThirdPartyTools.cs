/*
 * Tells whether a file name ends in one of the listed extensions.
 */
using System.Collections.Generic;
using System.IO;

namespace Welletec.Pilot.Client.PilotStorage
{
    public static class ThirdPartyTools
    {
        private static readonly HashSet<string> Kompas3DFileExtensions = new HashSet<string>
        {
            ".a3d", ".cdw", ".a3t", ".cdt", ".frt", ".frv", ".kdt", ".m3d", ".spt", ".spw"
        };

        public static bool IsKompas3DFile(string fileName)
        {
            // GetExtension keeps the leading dot, and the set uses the default case-sensitive
            // comparer, so "a.CDW" does not match.
            return Kompas3DFileExtensions.Contains(Path.GetExtension(fileName));
        }
    }
}
