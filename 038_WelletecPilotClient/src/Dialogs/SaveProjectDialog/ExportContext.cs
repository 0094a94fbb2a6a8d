/*
 * Holds the settings shared by one export run and builds the root Project node from them. The
 * settings are the folder and file name length limits and an optional attribute and type map. The
 * constructor sets the limits and the map first, because it then calls ResolveFolderName and hands
 * itself to the new Project. ResolveFolderName turns any title into a folder name that fits
 * FolderMaxSymbols.
 */
using System;
using System.IO;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportGostEntities;
using Welletec.Pilot.Client.ProjectImport;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog
{
    public class ExportContext
    {
        public const string INFO_FILE = "info.xml";
        internal const string SOURCE_FILES_FOLDER = "_sourceFiles";

        public ExportContext(IDocumentObject exportingProject, int folderMaxSymbols, int fileMaxSymbols, string exportToDirectorty, string exportingProjectName, ProjectImport.AttrsAndTypesMap attributesMap = null)
        {
            FolderMaxSymbols = folderMaxSymbols;
            FileMaxSymbols = fileMaxSymbols;

            AttributesMap = attributesMap;

            // The cleaned project name goes through IoUtils.GetSafeFolderPath against the target
            // directory, and only its last path segment is kept as the project folder name.
            var folderName = Path.GetFileName(IoUtils.GetSafeFolderPath(exportToDirectorty, ResolveFolderName(exportingProjectName)));
            Project = new Project(exportingProject, this, exportToDirectorty, folderName);
        }

        public int FolderMaxSymbols { get; private set; }
        public int FileMaxSymbols { get; private set; }


        public Project Project { get; private set; }

        public ProjectImport.AttrsAndTypesMap AttributesMap { get; private set; }

        public string ResolveFolderName(string folderName)
        {
            var validFileName = IoUtils.GetValidFileName(folderName);
            // Over-long names keep FolderMaxSymbols - 1 characters plus "~". For example, a limit
            // of 10 and a 15-character name give 9 characters + "~" = 10.
            if (validFileName.Length > FolderMaxSymbols)
                validFileName = validFileName.Substring(0, FolderMaxSymbols - 1) + "~";

            // Only one trailing whitespace character is dropped, and only after truncation, so a
            // name cut just after a space loses that space.
            if (char.IsWhiteSpace(validFileName[validFileName.Length - 1]))
                validFileName = validFileName.Substring(0, validFileName.Length - 1);

            // This runs after the length checks, so "..." shrinks to one character and the result
            // can be shorter than the limit.
            validFileName = validFileName.Replace("...", "_");
            return validFileName;
        }
    }
}
