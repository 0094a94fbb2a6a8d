/*
 * Static file utilities: MD5 hashing, template path lookup, deleting files, and saving or loading
 * objects as XML. The file and byte-array hash overloads open a stream and pass it to the Stream
 * overload, which calls a Stream extension method. Deletion never reports failure, serialization
 * lets errors propagate, and deserialization turns any failure into a default value.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Core
{
    public static class FileHelper
    {
        public static Md5 ComputeMd5(string filename)
        {
            using (var stream = File.OpenRead(filename))
            {
                return ComputeMd5(stream);
            }
        }

        public static Md5 ComputeMd5(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                stream.Position = 0;
                return ComputeMd5(stream);
            }
        }

        public static Md5 ComputeMd5(Stream stream)
        {
            return stream.ComputeMd5();
        }

        public static string GetTemplateFilename(string folder, string nameWithExt)
        {
            // The path starts at the application base directory, not the working directory, so
            // "Templates" and "a.xml" give BaseDirectory\Templates\a.xml.
            var filename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder, nameWithExt);

            return filename;
        }

        public static void DeleteFile(string filename)
        {
            try
            {
                // The read-only flag is cleared first because File.Delete refuses read-only files;
                // any error, such as a locked file, is swallowed.
                RemoveReadOnlyFlagFile(filename);
                File.Delete(filename);
            }
            catch (Exception)
            {
                //no log
            }
        }

        public static void RemoveReadOnlyFlagFile(string filename)
        {
            if (!File.Exists(filename))
                return;

            var attributes = File.GetAttributes(filename);
            if (attributes.HasFlag(FileAttributes.ReadOnly))
                File.SetAttributes(filename, FileAttributes.Normal);
        }

        public static void SerializeObject<T>(T serializableObject, string fileName)
        {
            if (serializableObject == null)
                return;

            try
            {
                var doc = new XmlDocument();
                // This uses the runtime type rather than T, so a derived instance writes its own
                // members; a null object returns early and writes no file.
                var xmlSerializer = new XmlSerializer(serializableObject.GetType());
                using (var memoryStream = new MemoryStream())
                {
                    xmlSerializer.Serialize(memoryStream, serializableObject);
                    memoryStream.Position = 0;
                    doc.Load(memoryStream);
                    doc.Save(fileName);
                    memoryStream.Close();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static T DeSerializeObject<T>(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return default(T);

            T objectOut = default(T);
            try
            {
                var xmldoc = new XmlDocument();
                xmldoc.XmlResolver = null;
                xmldoc.Load(fileName);
                var xmlString = xmldoc.OuterXml;
                using (var read = new StringReader(xmlString))
                {
                    var outType = typeof(T);
                    var serializer = new XmlSerializer(outType);

                    using (var textReader = new XmlTextReader(read))
                    {
                        textReader.XmlResolver = null;
                        XmlReader reader = textReader;
                        objectOut = (T)serializer.Deserialize(reader);
                        reader.Close();
                    }

                    read.Close();
                }
            }
            catch (Exception)
            {

            }

            // The result stays default(T), which is null for reference types, when the name is
            // empty or when loading or deserializing throws for any reason.
            return objectOut;
        }
    }
}
