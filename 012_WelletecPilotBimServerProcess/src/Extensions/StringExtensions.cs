/*
 * Adds a test that is true when a string array is null or has no elements.
 */
using System.Linq;

namespace Welletec.Pilot.BimServer.Process.Extensions
{
    internal static class StringExtensions
    {
        public static bool NullOrEmpty(this string[] arr) => arr == null || !arr.Any();
    }
}
