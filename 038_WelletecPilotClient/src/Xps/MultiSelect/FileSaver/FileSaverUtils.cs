/*
 * Chooses the name a document file is saved under and extracts extensions from file names.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Xps.MultiSelect.FileSaver
{
    public class FileSaverUtils
    {
        /// <summary>
        /// Precedence is the displayed name as given, then the template name, then the title. A
        /// template gets the displayed file's extension unless it already ends with it, ignoring
        /// case: Plan with scan.PDF gives Plan.PDF, and plan.pdf stays as is. Types File and
        /// externalFile_ use the bare title.
        /// </summary>
        public static string GetSavableFileName(IDocumentObject documentObject, INFile displayedFile, string displayedFileName = null, string templateName = null)
        {
            if (!string.IsNullOrEmpty(displayedFileName))
            {
                return displayedFileName;
            }

            if (!string.IsNullOrEmpty(templateName))
            {
                var extension = GetExtension(displayedFile.Name);
                if (!templateName.EndsWith(extension, System.StringComparison.OrdinalIgnoreCase))
                {
                    return templateName + extension;
                }
                return templateName;
            }

            if (documentObject.Type.Name == "File" || documentObject.Type.Name == "externalFile_")
            {
                return documentObject.GetTitle();
            }

            return documentObject.GetTitle() + GetExtension(displayedFile.Name);
        }

        /// <summary>
        /// Takes everything from the last dot: archive.tar.gz gives .gz, and README gives an empty
        /// string.
        /// </summary>
        public static string GetExtension(string file)
        {
            int index;
            if ((index = file.LastIndexOf('.')) != -1)
                return file.Substring(index);

            return "";
        }
    }
}
