/*
 * Receives the saved file path from IXpsMerger through OnSaveCompleted.
 */
namespace Welletec.Pilot.SDK
{
    public interface IXpsMergerSaveListener
    {
        void OnSaveCompleted(string filePath);
    }
}
