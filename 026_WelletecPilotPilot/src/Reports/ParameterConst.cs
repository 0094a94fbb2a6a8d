namespace Welletec.Pilot.Pilot.Reports
{
    /// <summary>
    /// Constant names shared between reports and the print server.
    /// </summary>
    public static class ParameterConst
    {
        /// <summary>
        /// Имя контекста в параметре для сервера печати.
        /// </summary>
        public const string CONTEXT_NAME = "PilotReportContext";
    }
}
