/*
 * Downloads a file to a given path and describes the result.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process
{
    public interface IFileLoader
    {
        IFileInfo Download(INFile inFile, string path);
    }
}
