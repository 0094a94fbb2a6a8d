/*
 * Every SDK field exposes its index name and comparison mode for its terms.
 */
namespace Welletec.Pilot.SDK
{
    public interface INamedField
    {
        string FieldName { get; }
        FieldComparerType ComparerType { get; }
    }
}
