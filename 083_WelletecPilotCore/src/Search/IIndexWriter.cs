/*
 * Index writer contract that reports uncommitted changes and commits them.
 */
namespace Welletec.Pilot.Core.Search
{
    public interface IIndexWriter
    {
        bool HasUncommittedChanges();

        void Commit();
    }
}
