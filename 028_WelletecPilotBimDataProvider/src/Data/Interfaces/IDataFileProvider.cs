/*
 * Opens a stream that reads the content of a described data file.
 */
using System.IO;

namespace Welletec.Pilot.Bim.DataProvider.Data.Interfaces
{
    public interface IDataFileProvider
    {
        Stream OpenRead(IDataFile file);
    }
}
