/*
 * Callbacks that report the validity of the signature and of the certificate, with a message on
 * failure, then signer details, a custom state and a completion call.
 */
using System.Windows.Media;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Told what a crypto provider found while reading an imported signature.
    /// </summary>
    public interface IImportedSignatureListener
    {
        void SignatureIsValid();
        void SignatureIsInvalid(string message);
        void CertificateIsValid();
        void CertificateIsInvalid(string message);
        void SetPublicKeyOid(string oid);
        void SetCadesType(CadesType cadesType);
        /// <summary>
        /// The icon is a WPF ImageSource, so implementers depend on WPF media types.
        /// </summary>
        void SetCustomState(ImageSource icon, string title, string description);
        void SetSignerName(string name);
        /// <summary>
        /// The date arrives as a string, not a DateTime, so any parsing is the listener's job.
        /// </summary>
        void SetSignDate(string signDate);
        void SetSignerRole(string role);
        void ReadCompleted();
    }
}
