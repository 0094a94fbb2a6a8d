/*
 * Asynchronously saves the merger tab's content to a file path.
 */
using System.Threading.Tasks;

namespace Welletec.Pilot.ClientCore
{
    public interface IDocumentMergerTab
    {
        Task SaveToAsync(string filepath);
    }
}
