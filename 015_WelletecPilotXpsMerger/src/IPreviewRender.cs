/*
 * Contract for asynchronously rendering a file into a given temporary directory.
 */
namespace Welletec.Pilot.XpsMerger
{
    using System.Threading.Tasks;
    using Welletec.Pilot.XpsRender.Merger;

    public interface IPreviewRender
    {
        Task RenderAsync(FileInfo fileInfo, string tempPath);
    }
}
