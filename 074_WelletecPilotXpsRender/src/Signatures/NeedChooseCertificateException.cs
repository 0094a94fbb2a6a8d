using Welletec.Pilot.Common;

namespace Welletec.Pilot.XpsRender.Signatures
{
    /// <summary>
    /// Raised when several certificates are found and none was chosen, with the name of the
    /// process that was looking for the certificate.
    /// </summary>
    public class NeedChooseCertificateException : ContextException
    {
        public NeedChooseCertificateException(string message, string processName)
            : base(message, processName)
        {

        }
    }
}
