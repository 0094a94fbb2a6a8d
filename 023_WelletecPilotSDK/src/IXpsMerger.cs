/*
 * Saves merged XPS output to a file path and notifies the given listener.
 */
namespace Welletec.Pilot.SDK
{
    public interface IXpsMerger
    {
        void SaveMergedXps(string filepath, IXpsMergerSaveListener saveListener);
    }
}
