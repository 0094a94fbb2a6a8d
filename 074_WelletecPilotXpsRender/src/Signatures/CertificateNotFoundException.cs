/*
 * Exception for a missing certificate that passes its message and process name on to
 * ContextException.
 */
using Welletec.Pilot.Common;

namespace Welletec.Pilot.XpsRender.Signatures
{
    public class CertificateNotFoundException : ContextException
    {
        public CertificateNotFoundException(string message, string processName)
            : base(message, processName)
        {

        }
    }
}
