/*
 * SDK fields that build a term requiring all given values, by name.
 */
namespace Welletec.Pilot.SDK
{
    public interface IContainsAllField<T> : INamedField
    {
        ISearchTerm ContainsAll(params T[] values);
    }
}
