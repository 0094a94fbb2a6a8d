/*
 * Reports whether a string array is null or has no elements.
 */
using System.Linq;

namespace Welletec.Pilot.BimViewer.Tools
{
    static class ArrayExtensions
    {
        public static bool NullOrEmpty(this string[] arr) => arr == null || !arr.Any();
    }
}
