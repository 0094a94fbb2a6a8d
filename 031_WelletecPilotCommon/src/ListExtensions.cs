using System.Collections.Generic;

namespace Welletec.Pilot.Common
{
    public static class ListExtensions
    {
        /// <summary>
        /// Removes one equal entry per item given (as DataClasses' RemoveAll of access records does);
        /// items not in the list are ignored.
        /// </summary>
        public static void RemoveAll<T>(this List<T> list, IEnumerable<T> toRemove)
        {
            foreach (var item in toRemove)
            {
                list.Remove(item);
            }
        }
    }
}
