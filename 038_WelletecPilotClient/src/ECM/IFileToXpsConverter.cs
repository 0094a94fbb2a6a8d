/*
 * Abstraction for converting a file to XPS, returning the resulting file path asynchronously.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.Client.ECM
{
    public interface IFileToXpsConverter
    {
        Task<string> ConvertToXps(string filePath, CancellationToken cancellationToken);
    }
}
