using System.Threading.Tasks;

namespace Welletec.Pilot.Client.Xps.MultiSelect.FileSaver
{
    /// <summary>
    /// The file name a document's type template gives it when its files are saved; null when its
    /// type has no template or the template gives nothing.
    /// </summary>
    public interface IFileNameTemplates
    {
        Task<string> FormatAsync(IDocumentObject document);
    }
}
