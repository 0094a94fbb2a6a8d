/*
 * Hands a provider's findings over as separate calls: a valid or invalid verdict for the signature
 * and for its certificate, with a message when invalid, then the signer's details.
 */
using System.Windows.Media;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Told what a crypto provider found while reading a document's signature.
    /// </summary>
    public interface IReadSignatureListener
    {
        void SignatureIsValid();
        void SignatureIsInvalid(string message);
        void CertificateIsValid();
        void CertificateIsInvalid(string message);
        void SetSignerName(string name);
        void SetSignDate(string signDate);
        /// <summary>
        /// The icon is a WPF ImageSource, so an implementer has to run with WPF.
        /// </summary>
        void SetCustomState(ImageSource icon, string title, string description);
        void SetSignerNameForeground(Color color);
        void SetIssuerName(string name);
        void SetSignerRole(string role);
        void ReadCompleted();
    }
}
