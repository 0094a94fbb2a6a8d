/*
 * Declares a file's path and name plus an Update operation.
 */
namespace Welletec.Pilot.Client.XpsMerger
{
    public interface IFileInfo
    {
        string FilePath { get; }
        string FileName { get; }
        void Update();
    }
}
