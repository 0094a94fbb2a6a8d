/*
 * SDK fields that build one term matching any listed value, by name.
 */
namespace Welletec.Pilot.SDK
{
    public interface IAnyOfField<T> : INamedField
    {
        ISearchTerm BeAnyOf(params T[] values);
    }
}
