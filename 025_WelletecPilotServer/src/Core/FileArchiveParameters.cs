/*
 * Describes file archive locations, either a plain folder or an S3 bucket, and serializes lists of
 * them to XML. FileArchiveParameterFromRecord turns a database record into the matching class.
 * FileArchivesList reads and writes a mixed list by using each item's class name as its element
 * name, so ReadXml can pick the class back. The S3 secret is held in a SecureString and reaches
 * XML only through the EncryptedSecretAccessKey attribute.
 */
using System;
using System.IO;
using System.Security;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Core
{
    public class FileArchiveParametersS3 : FileArchiveParameters
    {
        [XmlAttribute]
        public string AccessKeyId { get; set; }
        /// <summary>
        /// Excluded from XML; EncryptedSecretAccessKey is the serialized form of this value.
        /// </summary>
        [XmlIgnore]
        public SecureString SecretAccessKey { get; set; }
        [XmlAttribute]
        public string Url { get; set; }
        [XmlAttribute]
        public string Bucket { get; set; }
        [XmlAttribute]
        public string TempFolderPath { get; set; }
        [XmlAttribute]
        public string Region { get; set; }

        [XmlAttribute]
        public bool IsVirtualHostedStyle { get; set; }

        /// <summary>
        /// Converts between the XML attribute text and SecretAccessKey.
        /// FileArchiveParameterFromRecord assigns the EncryptAes output of the record's key, so
        /// that text is what the SecureString holds.
        /// </summary>
        [XmlAttribute]
        public string EncryptedSecretAccessKey
        {
            get => SecureStringEx.ConvertToUnsecureString(SecretAccessKey);
            set => SecretAccessKey = SecureStringEx.ConvertToSecureString(value);
        }
    }

    public class FileArchiveParameters : IFileArchiveParameter
    {
        private bool _isWritable;

        /// <summary>
        /// Folder starts empty and Id starts as Guid.Empty, so an element with those attributes
        /// absent still yields a non-null Folder.
        /// </summary>
        public FileArchiveParameters()
        {
            Folder = string.Empty;
            Id = Guid.Empty;
        }

        [XmlAttribute]
        public string Folder { get; set; }

        [XmlAttribute]
        public Guid Id { get; set; }

        [XmlAttribute]
        public bool IsWritable { get => _isWritable; set => _isWritable = value; }

        public static IFileArchiveParameter FileArchiveParameterFromRecord(FileArchiveRecord record, Guid id, bool isWritable)
        {
           // IsS3 selects the S3 subclass with all of its connection settings; otherwise only the
           // path, id and writable flag are kept.
           return record.IsS3 ?
                new FileArchiveParametersS3
                {
                    AccessKeyId = record.AccessKeyId,
                    EncryptedSecretAccessKey = record.SecretAccessKey.EncryptAes(),
                    Bucket = record.Bucket,
                    Folder = record.Path,
                    Id = id,
                    Url = record.Url,
                    IsWritable = isWritable,
                    TempFolderPath = record.TempFolder,
                    IsVirtualHostedStyle = record.IsVirtualHostedStyle,
                    Region = record.Region
                } :
                new FileArchiveParameters
                {
                    Folder = record.Path,
                    Id = id,
                    IsWritable = isWritable
                };
        }

    }

    public class FileArchivesList : System.Collections.Generic.List<IFileArchiveParameter>, IXmlSerializable
    {
        public XmlSchema GetSchema()
        {
            return null;
        }
        public FileArchivesList() {}
        public FileArchivesList(System.Collections.Generic.IEnumerable<IFileArchiveParameter> fileArchiveParameters)
        {
            AddRange(fileArchiveParameters);
        }

        public void ReadXml(XmlReader reader)
        {

            // The wrapping element must be named FileArchiveFolders, but WriteXml never writes it;
            // it relies on the enclosing element having that name.
            // An empty <FileArchiveFolders /> has no end element: reading on would consume the
            // parent's end element and lose the rest of the document.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.ReadStartElement("FileArchiveFolders");

            // Each child element is read by an XmlSerializer for the class named by the element,
            // which consumes that element and leaves the reader after it. Whitespace, comments and
            // other nodes are skipped one Read at a time.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    IFileArchiveParameter item;
                    switch (reader.Name)
                    {
                        case nameof(FileArchiveParametersS3):
                            item = new FileArchiveParametersS3();
                            break;
                        case nameof(FileArchiveParameters):
                            item = new FileArchiveParameters();
                            break;
                        default:
                            // Any element name other than the two class names aborts the whole
                            // read.
                            throw new XmlException("Unexpected element: " + reader.Name);
                    }
                    var serializer = new XmlSerializer(item.GetType());
                    item = (IFileArchiveParameter)serializer.Deserialize(reader);
                    Add(item);
                }
                else
                {
                    reader.Read();
                }
            }

            // Consumes the closing tag so the enclosing deserializer continues at the next
            // sibling.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            // Each item is written with its runtime type's name as the element name, the same
            // names that ReadXml switches on.
            foreach (var item in this)
            {
                var serializer = new XmlSerializer(item.GetType());
                serializer.Serialize(writer, item);
            }
        }
    }
}
