/*
 * Adapts an SDK IFile to IDataFile by forwarding each property. Source exposes the wrapped IFile
 * so DataFileProvider can cast it back when opening the contents.
 */
using System;
using Welletec.Pilot.Bim.DataProvider.Data.Interfaces;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Data.DataWrappers
{
    class DataFile : IDataFile
    {
        private IFile _file;

        public DataFile(IFile file)
        {
            _file = file;
        }

        public Guid Id => _file.Id;
        public long Size => _file.Size;
        public string Md5 => _file.Md5;
        public string Name => _file.Name;
        public DateTime Modified => _file.Modified;
        public DateTime Created => _file.Created;
        public DateTime Accessed => _file.Accessed;
        public object Source => _file;
    }
}
