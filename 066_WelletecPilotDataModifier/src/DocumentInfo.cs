/*
 * Describes a document to import: its name, timestamps, extra file lists and signatures, plus a
 * delegate that opens its content on demand. One constructor reads a path from disk, one takes
 * everything explicitly, and one copies metadata from another description with a new stream
 * source. DocumentSignature carries one signature's bytes, key OID and CAdES type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Welletec.Pilot.Common.Signatures;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public class DocumentInfo : IDocumentInfo
    {
        private readonly Func<Stream> _getStream;

        public DocumentInfo() { }

        public DocumentInfo(string filePath,
            string fileName = null,
            string fullSourcePath = null,
            List<string> additionalFiles = null,
            DateTime? created = null,
            DateTime? modified = null,
            DateTime? accessed = null)
        {
            // Opening read-only with FileShare.ReadWrite lets the file be read while another
            // process still has it open for writing.
            _getStream = () => File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            Name = fileName ?? Path.GetFileName(filePath);
            // Any timestamp not passed in is read from the file system at construction time, not
            // when the stream is opened.
            CreationTimeUtc = created ?? File.GetCreationTimeUtc(filePath);
            LastAccessTimeUtc = accessed ?? File.GetLastAccessTimeUtc(filePath);
            LastWriteTimeUtc = modified ?? File.GetLastWriteTimeUtc(filePath);
            FullSourcePath = fullSourcePath;
            AdditionalFiles = additionalFiles ?? new List<string>();
        }

        public DocumentInfo(string name,
            Func<Stream> getStream,
            DateTime creationTimeUtc,
            DateTime lastAccessTimeUtc,
            DateTime lastWriteTimeUtc)
        {
            _getStream = getStream;
            Name = name;
            CreationTimeUtc = creationTimeUtc;
            LastAccessTimeUtc = lastAccessTimeUtc;
            LastWriteTimeUtc = lastWriteTimeUtc;
        }

        /// <summary>
        /// Copies name, timestamps and the same AdditionalFiles list instance; FullSourcePath stays
        /// null and attributes, signatures and other settable values keep their defaults.
        /// </summary>
        public DocumentInfo(IDocumentInfo documentInfo, Func<Stream> getStream)
        {
            _getStream = getStream;
            Name = documentInfo.Name;
            CreationTimeUtc = documentInfo.CreationTimeUtc;
            LastAccessTimeUtc = documentInfo.LastAccessTimeUtc;
            LastWriteTimeUtc = documentInfo.LastWriteTimeUtc;
            AdditionalFiles = documentInfo.AdditionalFiles;
        }

        public string Name { get; }

        public string FullSourcePath { get; }

        public bool KeepContentUnchanged { get; set; }

        public Dictionary<string, string> Attributes { get; set; }

        public Guid TargetParentId { get; set; }

        public List<string> AttachedSourceFiles { get; set; } = new List<string>();

        public List<string> AdditionalFiles { get; set; } = new List<string>();

        public List<DocumentSignature> Signatures { get; set; } = new List<DocumentSignature>();

        public DateTime CreationTimeUtc { get; }
        public DateTime LastAccessTimeUtc { get; }
        public DateTime LastWriteTimeUtc { get; }

        /// <summary>
        /// Each call runs the delegate again; for the path constructor that opens a new FileStream
        /// every time, which the caller must dispose.
        /// </summary>
        public Stream GetStream()
        {
            return _getStream.Invoke();
        }
    }

    public class DocumentSignature
    {
        public DocumentSignature(byte[] signatureBase64, string publicKeyOid, CadesType cadesType)
        {
            SignatureBase64 = signatureBase64;
            PublicKeyOid = publicKeyOid;
            CadesType = cadesType;
        }

        public byte[] SignatureBase64 { get; }

        public string PublicKeyOid { get; }

        public CadesType CadesType { get; }

        /// <summary>
        /// Stores the bytes returned by ToBase64 together with the signature's key OID and CAdES
        /// type.
        /// </summary>
        public static DocumentSignature FromDetached(DetachedSignature signature)
        {
            return new DocumentSignature(signature.ToBase64(), signature.PublicKeyOid, signature.CadesType);
        }
    }
}
