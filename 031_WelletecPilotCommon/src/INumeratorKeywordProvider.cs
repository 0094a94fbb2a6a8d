using System.Collections.Generic;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Resolves the keywords of a numerator or message template against a source object. A
    /// provider returns null for a keyword it does not know, so providers can be chained.
    /// </summary>
    public interface INumeratorKeywordProvider<in T>
    {
        /// <summary>
        /// Format is the text after ':' in the placeholder, or null; depth counts nested lookups.
        /// </summary>
        object GetValue(T obj, string keyword, string format, int depth = 0);

        /// <summary>
        /// Every value of a keyword that can have several, e.g. all the people in a role.
        /// </summary>
        IEnumerable<object> GetValues(T obj, string keyword, string format, int depth = 0);
    }
}
