/*
 * SDK fields that build equality and existence terms for a named, typed field.
 */
namespace Welletec.Pilot.SDK
{
    public interface IField<T> : INamedField
    {
        ISearchTerm Be(T value);
        ISearchTerm Exists();
    }
}
