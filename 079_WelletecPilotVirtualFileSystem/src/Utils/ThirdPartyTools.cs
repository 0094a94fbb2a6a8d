/*
 * Tells whether a file name has one of a fixed set of extensions. The extension includes its dot,
 * and the default set compares case-sensitively, so .CDW doesn't match.
 */
using System.Collections.Generic;
using System.IO;

namespace Welletec.Pilot.VirtualFileSystem.Utils
{
    public static class ThirdPartyTools
    {
        private static readonly HashSet<string> Kompas3DFileExtensions =
            new HashSet<string>(new[] { ".a3d", ".cdw", ".a3t", ".cdt", ".frt", ".frv", ".kdt", ".m3d", ".spt", ".spw" });

        public static bool IsKompas3DFile(string fileName)
        {
            return Kompas3DFileExtensions.Contains(Path.GetExtension(fileName));
        }
    }
}
