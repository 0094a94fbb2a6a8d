/*
 * Holds fixed size constants and estimates a string's byte cost at three bytes per character, so
 * "abc" costs 9 and null costs 0.
 */
namespace Welletec.Pilot.Server.Core.Security
{
    public static class InputBudget
    {
        public const int NodeBytes = 16;
        public const int TextBytesPerChar = 3;
        public const int EventScalarBytes = 256;
        public const string OmittedMarker = "[journal details omitted: input limit or invalid data]";
        public const string TruncatedMarker = " [truncated]";

        public static long TextBytes(string value)
        {
            return (long)TextBytesPerChar * (value == null ? 0 : value.Length);
        }
    }
}
