/*
 * Resolves a placeholder keyword to a value for a given object.
 */
namespace Welletec.Pilot.Core
{
    using Welletec.Pilot.DataClasses;

    public interface INumeratorKeywordProvider
    {
        object GetValue(INObject obj, string keyword);
    }
}
