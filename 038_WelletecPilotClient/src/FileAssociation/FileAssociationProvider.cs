/*
 * Caches, per extension, the programs that AssociatedProgramsLoader finds in the registry. An
 * extension not yet cached is loaded on its first request and stored, and
 * InitWithCurrentExtensionsList replaces the whole cache with lists supplied by the caller.
 */
using System.Collections.Generic;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.FileAssociation
{
    public static class FileAssociationProvider
    {
        /// <summary>
        /// Keys are extensions exactly as passed in, compared case-sensitively by the default
        /// comparer.
        /// </summary>
        private static readonly Dictionary<string, List<ApplicationInfo>> Applications;

        static FileAssociationProvider()
        {
            Applications = new Dictionary<string, List<ApplicationInfo>>();
            var extensions = FileExtensionHelper.GetSupportedDocumentExtensions();
            foreach (var extension in extensions)
                Load(extension);
        }

        public static IEnumerable<ApplicationInfo> GetApplicationsForExtension(string extension)
        {
            List<ApplicationInfo> applications;
            // An empty list from the loader is cached too, so an extension with no programs is not
            // queried again.
            if (!Applications.TryGetValue(extension, out applications))
            {
                applications = Load(extension);
                Applications[extension] = applications;
            }

            return applications;
        }

        internal static void InitWithCurrentExtensionsList(Dictionary<string, List<ApplicationInfo>> extensionsInfos)
        {
            // The given lists are stored by reference, not copied.
            Applications.Clear();
            foreach (var extensionsInfo in extensionsInfos)
            {
                Applications[extensionsInfo.Key] = extensionsInfo.Value;
            }
        }

        /// <summary>
        /// Always queries the registry anew through a new loader; nothing is cached here.
        /// </summary>
        public static List<ApplicationInfo> Load(string extension)
        {
            var loader = new AssociatedProgramsLoader();
            loader.Load(extension);
            return loader.Applications;
        }
    }
}
