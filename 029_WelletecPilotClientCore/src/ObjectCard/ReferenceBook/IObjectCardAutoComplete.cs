/*
 * Contract keyed by attribute name: fill a value, test whether one is empty, and clear what was
 * filled.
 */
namespace Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook
{
    public interface IObjectCardAutoComplete
    {
        void Fill(string attributeName, object value);
        bool IsEmpty(string attrName);
        void ClearFilled(string attribute);
    }
}
