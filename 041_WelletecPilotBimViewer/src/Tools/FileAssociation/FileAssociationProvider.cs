/*
 * Caches associated programs per extension in a static dictionary, so the registry is scanned only
 * on the first request for an extension. Keys compare case-sensitively, so ".IFC" and ".ifc" are
 * loaded and cached separately.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.BimViewer.Tools.FileAssociation
{
    public class FileAssociationProvider
    {
        private static readonly Dictionary<string, List<ApplicationInfo>> Applications = new Dictionary<string, List<ApplicationInfo>>();
        public static IEnumerable<ApplicationInfo> GetApplicationsForExtension(string extension)
        {
            if (!Applications.TryGetValue(extension, out var applications))
            {
                applications = Load(extension);
                Applications[extension] = applications;
            }
            return applications;
        }

        private static List<ApplicationInfo> Load(string extension)
        {
            var loader = new AssociatedProgramsLoader();
            loader.Load(extension);
            return loader.Applications;
        }
    }
}
