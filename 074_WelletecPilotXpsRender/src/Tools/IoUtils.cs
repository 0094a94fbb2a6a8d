namespace Welletec.Pilot.XpsRender.Tools
{
    using System;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Stream copies and file names for the viewer, the client and the merger: memory copies of
    /// document streams, package URIs for PackageStore, and free, valid names in a folder.
    /// </summary>
    public static class IoUtils
    {
        /// <summary>
        /// Copies the stream from its start into a new memory stream, positioned at 0; the source
        /// stays open and its position is put back.
        /// </summary>
        public static MemoryStream CreateMemoryStream(this Stream stream)
        {
            var memoryStream = new MemoryStream();
            CopyStream(stream, memoryStream);
            memoryStream.Position = 0;
            return memoryStream;
        }

        /// <summary>
        /// Copies the whole source (from its start when it can seek) to the target's current
        /// position.
        /// </summary>
        public static void CopyStream(this Stream source, Stream target)
        {
            var position = source.CanSeek ? source.Position : 0;
            if (source.CanSeek)
                source.Position = 0;
            source.CopyTo(target);
            if (source.CanSeek)
                source.Position = position;
        }

        public static byte[] StreamToByteArray(Stream stream)
        {
            using (var memoryStream = CreateMemoryStream(stream))
            {
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// A URI no other package in the PackageStore holds.
        /// </summary>
        public static Uri GetRandomPackageUri()
        {
            return new Uri("memorystream://" + Guid.NewGuid().ToString("N") + ".xps");
        }

        /// <summary>
        /// The name with every character a file name may not hold replaced by '_'.
        /// </summary>
        public static string GetValidFileName(string fileName)
        {
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            return new string(fileName.Select(c => invalid.Contains(c) || char.IsControl(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// The path with every character a path may not hold replaced by '_'.
        /// </summary>
        public static string GetValidFilePath(string filePath)
        {
            var invalid = Path.GetInvalidPathChars().Concat(new[] { '*', '?', '"', '<', '>', '|' }).ToArray();
            return new string(filePath.Select(c => invalid.Contains(c) || char.IsControl(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// The full path of a file called fileName with the extension (".xps") in the folder that
        /// no file holds yet: "name.xps", else "name (1).xps", "name (2).xps", ...
        /// </summary>
        public static string GetSafeFileName(string fileName, string folder, string extension)
        {
            var name = GetValidFileName(fileName);
            var path = Path.Combine(folder, name + extension);
            for (var i = 1; File.Exists(path); i++)
                path = Path.Combine(folder, $"{name} ({i}){extension}");
            return path;
        }

        /// <summary>
        /// The full path of a folder called folderName in the parent folder that no folder or file
        /// holds yet, numbered as GetSafeFileName does.
        /// </summary>
        public static string GetSafeFolderPath(string parentFolder, string folderName)
        {
            var name = GetValidFileName(folderName);
            var path = Path.Combine(parentFolder, name);
            for (var i = 1; Directory.Exists(path) || File.Exists(path); i++)
                path = Path.Combine(parentFolder, $"{name} ({i})");
            return path;
        }

        /// <summary>
        /// The path to save fileName + postfix with the extension in the folder: the existing file
        /// is taken when overwrite is set, else a free name is picked.
        /// </summary>
        public static string PrepareFilePathToSave(string extension, string destinationFolder, string fileName, bool overwrite, string postfix = null)
        {
            var name = fileName + postfix;
            if (overwrite)
                return Path.Combine(destinationFolder, GetValidFileName(name) + extension);
            return GetSafeFileName(name, destinationFolder, extension);
        }
    }
}
