/*
 * Converts a file path to a document, XPS or PDF asynchronously, each call taking a
 * CancellationToken and completing with a string.
 */
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Core;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Client.ECM
{
    public interface IFileConverter
    {
        /// <summary>
        /// Сконвертировать файл в документ
        /// </summary>
        Task<string> ConvertToDocumentAsync(string filePath, CancellationToken cancellationToken);
        Task<string> ConvertToXpsAsync(string filePath, CancellationToken cancellationToken);
        /// <summary>
        /// Only the PDF conversion also takes a printer name.
        /// </summary>
        Task<string> ConvertToPdfAsync(string filePath, string pilotPdfPrinterName, CancellationToken cancellationToken);
    }
}
