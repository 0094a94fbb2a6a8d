/*
 * Drops a model part cache; restore defaults to false.
 */
namespace Welletec.Pilot.BimUtils.Database.BimMergers
{
    public interface IModelPartStorage
    {
        void DropCache(bool restore = false);
    }
}
