/*
 * Adds format-string AppendLine overloads to StringBuilder. Each one formats with AppendFormat,
 * adds a line terminator and returns the same builder for chaining.
 */
using System.Text;

namespace Welletec.Pilot.Common
{
    static class StringBuilderEx
    {
        public static StringBuilder AppendLine(this StringBuilder builder, string format, params object[] args)
        {
            builder.AppendFormat(format, args)
                .AppendLine();
            return builder;
        }

        public static StringBuilder AppendLine(this StringBuilder builder, string format, object arg0)
        {
            builder.AppendFormat(format, arg0)
                .AppendLine();
            return builder;
        }
    }
}
