/*
 * Static file-system helpers: MD5 hashing of files, byte arrays or streams, all routed through the
 * stream overload; best-effort delete and copy that swallow exceptions; a free-space lookup that
 * reports -1 when the drive can't be resolved; and XML serialization of objects to files and back.
 * Deletion clears the read-only attribute first, and deserialization returns the type's default on
 * any failure.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;

namespace Welletec.Pilot.Common.Utils
{
    public static class FileHelper
    {
        /// <summary>
        /// Opens the file read-only and closes it once the hash is computed. A missing file throws
        /// rather than returning a value.
        /// </summary>
        public static DataClasses.Md5 ComputeMd5(string filename)
        {
            using (FileStream stream = File.OpenRead(filename))
                return ComputeMd5(stream);
        }

        public static DataClasses.Md5 ComputeMd5(byte[] bytes)
        {
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                stream.Position = 0;
                return ComputeMd5(stream);
            }
        }

        /// <summary>
        /// Delegates to a Stream extension method, passing 1024 * 1024 (1 MiB) as its argument.
        /// </summary>
        public static DataClasses.Md5 ComputeMd5(Stream stream)
        {
            return stream.ComputeMd5(1024 * 1024);
        }
        
        /// <summary>
        /// Resolves against the application's base directory, not the current working directory.
        /// For example, folder "Templates" and name "a.xml" give &lt;base&gt;/Templates/a.xml.
        /// </summary>
        public static string GetTemplateFilename(string folder, string nameWithExt)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder, nameWithExt);
        }

        /// <summary>
        /// The read-only flag is cleared first because File.Delete refuses read-only files. Any
        /// failure, such as a locked file, is silently ignored.
        /// </summary>
        public static void DeleteFile(string filename)
        {
            try
            {
                RemoveReadOnlyFlagFile(filename);
                File.Delete(filename);
            }
            catch (Exception)
            {
            }
        }

        public static void CopyFile(FileInfo fi, string path, bool rec = true)
        {
            try
            {
                // rec is passed as the overwrite flag, so by default an existing target is
                // replaced. Failures are ignored and the caller gets no signal.
                fi.CopyTo(path, rec);
            }
            catch (Exception)
            {
            }
        }

        public static void RemoveReadOnlyFlagFile(string filename)
        {
            if (!File.Exists(filename)) return;
            if ((File.GetAttributes(filename) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                File.SetAttributes(filename, FileAttributes.Normal);
            }
        }

        /// <summary>
        /// Returns -1 when the drive can't be found or queried, so callers must treat a negative
        /// value as unknown rather than as no space.
        /// </summary>
        public static long GetFreeSpace(string path)
        {
            long freeSpace = -1;
            try 
            {
                DriveInfo root = GetRoot(path);
                if (root != null)
                    freeSpace = root.AvailableFreeSpace;
            }
            catch (Exception)
            {
                freeSpace = -1;
            }
            return freeSpace;
        }
        
        public static DriveInfo GetRoot(string path)
        {
            DriveInfo root;
            try
            {
                // On Windows this picks the first drive whose name is a case-insensitive prefix of
                // the path, so "c:\data" matches "C:\", and no match gives null. Elsewhere a
                // DriveInfo is built from the path itself. Any exception yields null.
                root = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) 
                    ? DriveInfo.GetDrives().FirstOrDefault(drive => path.StartsWith(drive.Name, true,CultureInfo.CurrentCulture)) 
                    : new DriveInfo(path);
            }
            catch (Exception)
            {
                root = null;
            }

            return root;
        }

        public static void SerializeObject<T>(T serializableObject, string fileName) where T: class
        {
            if (serializableObject == null) return;
            var xmlDocument = new XmlDocument();
            // Uses the object's runtime type rather than T, so members of derived types are
            // written too.
            var serializer = new XmlSerializer(serializableObject.GetType());
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.Serialize(stream, serializableObject);
                stream.Position = 0;
                // The serialized XML is loaded into an XmlDocument, so the file is written by
                // XmlDocument.Save rather than directly by the serializer.
                xmlDocument.Load(stream);
                xmlDocument.Save(fileName);
                stream.Close();
            }
        }

        /// <summary>
        /// Returns default(T) for a null or empty name and on any load or deserialization failure,
        /// so a default result doesn't show which case occurred.
        /// </summary>
        public static T DeSerializeObject<T>(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return default(T);
            var objectOut = default(T);

            try
            {
                var xmlDocument = new XmlDocument();
                // Clearing the resolver here and on the reader stops external DTDs and entities
                // from being fetched during parsing.
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(fileName);
                var xmlString = xmlDocument.OuterXml;

                using (var read = new StringReader(xmlString))
                {
                    var outType = typeof(T);
                    var xmlSerializer = new XmlSerializer(outType);
                    using (var xmlReader = new XmlTextReader(read))
                    {
                        xmlReader.XmlResolver = null;
                        objectOut = (T)xmlSerializer.Deserialize(xmlReader);
                        xmlReader.Close();
                    }

                    read.Close();
                }
            }
            catch (Exception)
            { }

            return objectOut;
        }
    }
}
