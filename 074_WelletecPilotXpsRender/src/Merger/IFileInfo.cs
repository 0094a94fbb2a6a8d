/*
 * Describes a file by path and name, with an Update method to refresh its state.
 */
namespace Welletec.Pilot.XpsRender.Merger
{
    public interface IFileInfo
    {
        string FilePath { get; }
        string FileName { get; }
        void Update();
    }
}
