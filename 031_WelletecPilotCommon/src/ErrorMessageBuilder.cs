/*
 * Builds a plain-text report of an exception and its whole chain of inner exceptions, one block
 * per level from outermost to innermost. Each block lists the message, the target method if it can
 * be read, the exception type, the assembly and class, and the stack trace. Every read of the
 * target method goes through GetTargetSite, so a failing read leaves lines out instead of breaking
 * the report.
 */
using System;
using System.Reflection;
using System.Text;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Service for getting info about last Exception
    /// </summary>
    public static class ErrorMessageBuilder
    {
        /// <summary>
        /// Gets info about last Exception
        /// </summary>
        /// <returns>
        /// 1. Exception full string for exception\inner exception.
        /// 2. Method and exception type for exception
        /// 3. Method and exception type for inner exception
        /// 4. Exception stack trace
        /// </returns>
        public static string GetExceptionInfo(Exception exception)
        {
            var builder = new StringBuilder();
            // With no inner exception this new instance matches nothing in the chain, so the inner
            // heading is skipped.
            var innerException = new Exception();
            if (exception.InnerException != null)
                innerException = exception.InnerException;

            builder.AppendLine("Exception stack");
            builder.AppendLine("---");

            for (var ex = exception; ex != null; ex = ex.InnerException)
            {
                // Only the direct inner exception gets the heading: for A wrapping B wrapping C,
                // the heading appears before B but not before C.
                if (ex == innerException)
                {
                    builder.AppendLine("Inner exception stack");
                    builder.AppendLine();
                }

                builder.AppendLine("Message: " + ex.Message);
                var method = GetTargetSite(ex);
                if (method != null)
                    builder.AppendLine("Method: " + GetTargetSite(ex));
                builder.AppendLine("Exception type: " + ex.GetType());

                // Assembly and class are taken from the outermost exception's target site, so
                // every block repeats the same two lines.
                method = GetTargetSite(exception);
                if (method != null)
                {
                    var type = method.DeclaringType;
                    if (type != null)
                    {
                        builder.AppendLine("Assembly name: " + type.Assembly.FullName);
                        builder.AppendLine("Execution class: " + type);
                    }
                }

                builder.AppendLine();
                builder.AppendLine("Call stack: \r\n" + ex.StackTrace);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Any exception raised while reading TargetSite yields null, and callers then omit the
        /// related lines.
        /// </summary>
        private static MethodBase GetTargetSite(Exception exception)
        {
            try
            {
                return exception.TargetSite;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
