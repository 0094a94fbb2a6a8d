/*
 * Placeholder texts put into condition log messages in place of real values: a null value, a value
 * that must be non-null, and empty or non-empty lists.
 */
namespace Welletec.Pilot.AutomationScripts
{
    public static class AutomationLoggerConstants
    {
        public static readonly string NotNull = "<NotNull>";
        public static readonly string Null = "<Null>";
        public static readonly string NotEmptyList = "<NotEmpty>";
        public static readonly string EmptyList = "<Empty>";
    }
}
