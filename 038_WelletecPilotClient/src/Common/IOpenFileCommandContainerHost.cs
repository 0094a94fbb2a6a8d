/*
 * Host that answers whether a file can open, gives its extension and gets its path asynchronously.
 */
using System.Threading.Tasks;

namespace Welletec.Pilot.Client.Common
{
    public interface IOpenFileCommandContainerHost
    {
        bool CanOpenFile();
        string GetFileExtension();
        Task<string> GetFilePathAsync();
    }
}
