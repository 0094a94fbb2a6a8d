/*
 * Wraps a System.IO FileInfo behind the IFileInfo interface, exposing its size, full path and file
 * name; each property reads the wrapped FileInfo when accessed.
 */
using System.IO;

namespace Welletec.Pilot.BimServer.Process
{
    class FileInfoImpl : IFileInfo
    {
        private readonly FileInfo _fileInfo;

        public FileInfoImpl(string filename)
        {
            _fileInfo = new FileInfo(filename);
        }

        public long Length
        {
            get { return _fileInfo.Length; }
        }

        public string PhysicalPath
        {
            get { return _fileInfo.FullName; }
        }

        public string Name
        {
            get { return _fileInfo.Name; }
        }
    }
}
