/*
 * Exception for report failures. When PilotReport finds one as the inner exception of a
 * document-creation error, it shows it with full exception details. The protected constructor
 * supports serialization.
 */
namespace Welletec.Pilot.Pilot.Reports
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class ReportException : Exception
    {
        public ReportException()
        {
        }

        public ReportException(string message) : base(message)
        {
        }

        public ReportException(string message, Exception inner) : base(message, inner)
        {
        }

        protected ReportException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
