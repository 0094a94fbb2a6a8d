/*
 * Names and deletes the ".map" sidecar that sits beside a ranged data file.
 */
using System.IO;

namespace Welletec.Pilot.LocalStorage
{
    public static class RangedFileHelper
    {
        public static string MapFile(string path)
        {
            return path + ".map";
        }

        public static bool ExistsMapFile(string path)
        {
            return File.Exists(MapFile(path));
        }

        public static void Delete(string path)
        {
            // The data file is deleted first, and the map file is deleted only if it exists.
            File.Delete(path);

            string mapFile = MapFile(path);
            if (File.Exists(mapFile))
            {
                File.Delete(mapFile);
            }
        }
    }
}
