/*
 * Exception for anticipated report conditions. When PilotReport finds one as the inner exception
 * of a document-creation error, it shows only the message as an error, without exception details.
 */
namespace Welletec.Pilot.Pilot.Reports
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class ReportExpectedException : Exception
    {
        public ReportExpectedException()
        {
        }

        public ReportExpectedException(string message) : base(message)
        {
        }

        public ReportExpectedException(string message, Exception inner) : base(message, inner)
        {
        }

        protected ReportExpectedException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
