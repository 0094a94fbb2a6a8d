/*
 * Asynchronously saves an XPS stream with injections into a memory stream; the graphic layer
 * option defaults to None.
 */
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client
{
    public interface IXpsFileSaver
    {
        Task<MemoryStream> SaveXpsFileWithInjectionsAsync(IDocumentObject obj, INFile file, Stream xpsStream, GraphicLayerOption option = GraphicLayerOption.None);
    }
}
