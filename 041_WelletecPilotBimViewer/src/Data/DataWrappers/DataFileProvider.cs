/*
 * Opens an IDataFile by casting its Source back to IFile. A Source of any other type makes the
 * explicit cast throw InvalidCastException.
 */
using Welletec.Pilot.Bim.DataProvider.Data.Interfaces;
using Welletec.Pilot.SDK;
using System.IO;

namespace Welletec.Pilot.BimViewer.Data.DataWrappers
{
    class DataFileProvider : IDataFileProvider
    {
        private readonly IFileProvider _fileProvider;

        public DataFileProvider(IFileProvider fileProvider)
        {
            _fileProvider = fileProvider;
        }
        public Stream OpenRead(IDataFile file)
        {
            return _fileProvider.OpenRead((IFile)file.Source);
        }
    }
}
