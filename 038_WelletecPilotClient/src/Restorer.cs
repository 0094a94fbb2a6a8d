/*
 * Copies an object's stored file into a "Restored" folder under the user folder and reports the
 * path written. Save picks the file and its name through GetFileInfo. It refuses when the file is
 * missing or incomplete in local storage, or when the name resolves outside the folder. Otherwise
 * it picks a free file name and copies the stream.
 */
using System;
using System.IO;
using System.Linq;
using Welletec.Pilot.Client.Controls.Tools;
using Welletec.Pilot.Client.ProjectFiles.Tools;
using Welletec.Pilot.Core;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.Client
{
    public static class Restorer
    {
        /// <summary>
        /// On refusal it returns false with a null path; the "Restored" folder is created first
        /// either way.
        /// </summary>
        public static bool Save(NObject obj, NType type, IFileStorage fileStorage, string userFolder, out string outputFilePath)
        {
            outputFilePath = null;
            var recoveryDirPath = Path.Combine(userFolder, "Restored");
            if (!Directory.Exists(recoveryDirPath))
                Directory.CreateDirectory(recoveryDirPath);

            var fileInfo = GetFileInfo(obj, type);
            if (fileInfo == null)
                return false;

            if (!fileStorage.Exists(fileInfo.Item2) || !fileStorage.IsFull(fileInfo.Item2))
                return false;

            var outputPath = Path.Combine(recoveryDirPath, fileInfo.Item1);
            if (!IsInsideFolder(recoveryDirPath, outputPath))
                return false;

            outputFilePath = GetUniquePath(outputPath);
            using (var source = fileStorage.Open(fileInfo.Item2))
            using (var dest = File.Create(Path.Combine(outputFilePath)))
                source.CopyTo(dest);

            return true;
        }

        /// <summary>
        /// Project files and folders use their first file under the item name. Other objects use
        /// their first file with a supported document name and put that file's extension on the
        /// title, so title "Spec" and file "a.pdf" give "Spec.pdf". Null means there is no usable
        /// file.
        /// </summary>
        private static Tuple<string, Guid> GetFileInfo(NObject obj, NType type)
        {
            var name = ProjectItemNameCalculator.Calculate(obj, type);
            if (ObjectClassHelper.IsProjectFileOrFolderType(type))
            {
                if (!obj.Files.Any())
                    return null;

                return new Tuple<string, Guid>(name, obj.Files[0].Id);
            }

            var file = obj.Files.FirstOrDefault(x => x.Name.IsSupportedDocument());
            if (file == null)
                return null;

            return new Tuple<string, Guid>(Path.ChangeExtension(name, Path.GetExtension(file.Name)), file.Id);
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            // The trailing separator stops a sibling folder such as "Restored2" from matching the
            // "Restored" prefix.
            var basePath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private static string GetUniquePath(string desiredPath)
        {
            int num = 2;
            string directoryName = Path.GetDirectoryName(desiredPath);
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(desiredPath);
            string extension = Path.GetExtension(desiredPath);
            string outputPath = desiredPath;
            // Adds a counter before the extension, starting at 2. If "Spec.pdf" exists,
            // "Spec(2).pdf" is tried, then "Spec(3).pdf", and so on.
            while (File.Exists(outputPath))
            {
                outputPath = Path.Combine(directoryName, string.Format("{0}({1}){2}", fileNameWithoutExtension, num, extension));
                ++num;
            }
            return outputPath;
        }
    }
}
