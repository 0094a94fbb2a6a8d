/*
 * Holds one shared string constant, CONTEXT_NAME, for code in the reports namespace.
 */
namespace Welletec.Pilot.Pilot.Reports
{
    public static class ParameterConst
    {
        public const string CONTEXT_NAME = "PilotReportContext";
    }
}
