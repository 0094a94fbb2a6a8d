/*
 * Copies an object's stored file into a Restored subfolder of the user folder and returns the
 * written path, or an empty string when nothing can be restored. Save gets a name and file id from
 * GetFileInfo and checks that the file is present and complete in file storage. It refuses a
 * destination outside the Restored folder. It then adds (2), (3) and so on to the name until no
 * existing file clashes.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using System;
using System.IO;
using System.Linq;

namespace Welletec.Pilot.LocalStorage
{
    public static class Restorer
    {
        public static string Save(INObject obj, INType type, IFileStorage fileStorage, string userFolder)
        {
            // A null type means the object's type was not found, so no folder is created and
            // nothing is copied.
            if (type == null)
                return string.Empty;

            var restoredFolder = Path.Combine(userFolder, "Restored");
            if (!Directory.Exists(restoredFolder))
                Directory.CreateDirectory(restoredFolder);

            var info = GetFileInfo(obj, type);
            if (info == null)
                return string.Empty;
            
            // A file that is missing, or only partly held in storage, is not restored.
            if (!fileStorage.Exists(info.Item2) || !fileStorage.IsFull(info.Item2)) return string.Empty;

            var destFileName = Path.Combine(restoredFolder, info.Item1);
            // Rejects a name that, once resolved to a full path, would fall outside the Restored
            // folder.
            if (!IsInsideFolder(restoredFolder, destFileName))
                return string.Empty;
            var uniquePath = GetUniquePath(destFileName);
            using (var stream = fileStorage.Open(info.Item2))
            using (var destStream = File.Create(Path.Combine(uniquePath)))
            {
                stream.CopyTo(destStream);
                return uniquePath;
            }
        }

        private static Tuple<string, Guid> GetFileInfo(INObject obj, INType type)
        {
            var title = ProjectItemNameCalculator.Calculate(obj, type);
            // Project files and folders use their first file whatever its kind. Other objects use
            // the first file with a supported document extension.
            if (type.IsProjectFileOrFolder())
            {
                if (!obj.ActualFileSnapshot.Files.Any()) return null;
                return new Tuple<string, Guid>(title, obj.ActualFileSnapshot.Files[0].Id);
            }

            var file = obj.ActualFileSnapshot.Files.FirstOrDefault(x => FileExtensionHelper.IsSupportedDocument(x.Name));
            if (file == null)
                return null;

            // The title takes the chosen file's extension. For example, title Report with file
            // scan.pdf gives Report.pdf.
            return new Tuple<string, Guid>(Path.ChangeExtension(title, Path.GetExtension(file.Name)), file.Id);
        }

        private static string GetUniquePath(string desiredPath)
        {
            if (!ValidatePath(desiredPath))
                throw new ArgumentException("Path " + desiredPath + " is invalid.");

            var suffix = 2;
            var directory = Path.GetDirectoryName(desiredPath);

            if (directory == null) throw new ArgumentException("Cannot retrieve directory from path " + desiredPath);

            var filename = Path.GetFileNameWithoutExtension(desiredPath);
            var extension = Path.GetExtension(desiredPath);

            var original = desiredPath;
            // Example: if Report.pdf exists, Report(2).pdf is tried, then Report(3).pdf, until a
            // free name is found.
            while (File.Exists(original))
            {
                original = Path.Combine(directory, string.Format("{0}({1}){2}", filename, suffix, extension));
                ++suffix;
            }

            return original;
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            // The trailing separator stops a sibling such as RestoredOld from matching the
            // Restored prefix.
            var fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullFolder, StringComparison.Ordinal);
        }

        private static bool ValidatePath(string val)
        {
            var validname = Path.GetFullPath(val);
            return !string.IsNullOrEmpty(validname);
        }
    }
}
