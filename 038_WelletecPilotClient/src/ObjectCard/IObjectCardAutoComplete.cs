/*
 * Auto-completion for object card attributes, which fills an attribute by name, checks whether one
 * is empty, and clears filled values.
 */
namespace Welletec.Pilot.Client.ObjectCard
{
    using DataClasses;
    using global::Welletec.Pilot.Core;

    public interface IObjectCardAutoComplete
    {
        void Fill(string attributeName, object value);

        bool IsInitialized { get; }

        bool IsEmpty(string attrName);
        void ClearFilled(string attribute);
    }
}
