/*
 * Describes a document to be stored: its name, its three file timestamps and a deferred way to
 * open its content as a stream. Three constructors fill it: from a file on disk, from explicit
 * values plus a stream factory, or by copying another IDocumentInfo's name and times with a new
 * factory. GetStream calls whichever factory the constructor kept.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Welletec.Pilot.ClientCore
{
    public class DocumentInfo: IDocumentInfo
    {
        private readonly Func<Stream> _getStream;

        public string Name { get; private set; }
        public string FullSourcePath { get; private set; }
        public Dictionary<string, string> Attributes { get; set; }
        public List<string> AttachedSourceFiles { get; set; } = new List<string>();

        /// <summary>
        /// Leaves the stream factory null, so GetStream on an instance built this way throws
        /// NullReferenceException.
        /// </summary>
        public DocumentInfo()
        {
        }

        public DateTime CreationTime { get; private set; }
        public DateTime LastAccessTime { get; private set; }
        public DateTime LastWriteTime { get; private set; }

        public DocumentInfo(string filePath, string fullSourcePath = null)
        {
            // The file is opened only when GetStream is called, and each call opens a new
            // read-only stream. FileShare.ReadWrite lets it read a file that another handle has
            // open for writing.
            _getStream = () => File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            Name = Path.GetFileName(filePath);
            CreationTime = File.GetCreationTime(filePath);
            LastAccessTime = File.GetLastAccessTime(filePath);
            LastWriteTime = File.GetLastWriteTime(filePath);
            FullSourcePath = fullSourcePath;
        }

        public DocumentInfo(string name, Func<Stream> getStream, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime)
        {
            _getStream = getStream;
            Name = name;
            CreationTime = creationTime;
            LastAccessTime = lastAccessTime;
            LastWriteTime = lastWriteTime;
        }

        /// <summary>
        /// Copies only the name and timestamps; FullSourcePath, Attributes and AttachedSourceFiles
        /// are not taken from the source.
        /// </summary>
        public DocumentInfo(IDocumentInfo documentInfo, Func<Stream> getStream)
        {
            _getStream = getStream;
            Name = documentInfo.Name;
            CreationTime = documentInfo.CreationTime;
            LastAccessTime = documentInfo.LastAccessTime;
            LastWriteTime = documentInfo.LastWriteTime;
        }

        public Stream GetStream() => _getStream();
    }
}
