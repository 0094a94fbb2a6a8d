/*
 * SDK fields that build bounded range terms and existence terms by field name.
 */
namespace Welletec.Pilot.SDK
{
    public interface IRangeField<T> : INamedField
    {
        ISearchTerm BeInRange(T from, T to);
        ISearchTerm Exists();
    }
}
