/*
 * Predicate that decides which field names, and which attributes by type id and name, are
 * accepted.
 */
namespace Welletec.Pilot.Core.Search
{
    public interface IFieldFilter
    {
        bool Accept(string fieldName);
        bool AcceptAttr(int typeId, string name);
    }
}
