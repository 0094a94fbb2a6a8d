/*
 * Merges a source into a model part cache writer (remove defaults to true) and validates a
 * destination into a writer.
 */
namespace Welletec.Pilot.BimUtils.Database.BimMergers
{
    public interface IBimDatabaseMerger
    {
        void Merge(string source, IModelPartDatabaseWriter cache, IModelPartInfo modelPartInfo, bool remove = true);

        IModelPartDatabaseWriter ValidateCache(string destination, IModelPartStorage modelPartStorage);
    }
}
