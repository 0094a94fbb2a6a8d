/*
 * Collects the results of reading one signature through a series of callbacks and delivers them as
 * a single object. Each listener creates its result object once. The Set and validity methods fill
 * its fields in whatever order they are called, and ReadCompleted passes the filled object to the
 * action given at construction. The imported-signature pair works the same way, but it records the
 * public key OID and CAdES type instead of issuer and name colour.
 */
using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;
using Welletec.Pilot.XpsRender.Signatures;
using System.Windows.Media;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.XpsRender.Sdk
{
    public class ReadSignatureListener : IReadSignatureListener
    {
        /// <summary>
        /// May be null, in which case ReadCompleted does nothing.
        /// </summary>
        private readonly Action<ProcessedSignature> _onReadAction;
        /// <summary>
        /// One instance per listener, so repeated reads through the same listener update and
        /// re-deliver the same object.
        /// </summary>
        private readonly ProcessedSignature _processedSignature;

        public ReadSignatureListener(Action<ProcessedSignature> onReadAction)
        {
            _onReadAction = onReadAction;
            _processedSignature = new ProcessedSignature();
        }

        public void SignatureIsValid()
        {
            _processedSignature.IsValid = SignatureCheckResult.Valid;
        }

        /// <summary>
        /// Signature and certificate failures share InvalidMessage, so whichever invalid callback
        /// runs last decides the message.
        /// </summary>
        public void SignatureIsInvalid(string message)
        {
            _processedSignature.IsValid = SignatureCheckResult.Invalid;
            _processedSignature.InvalidMessage = message;
        }

        public void CertificateIsValid()
        {
            _processedSignature.IsCertificateValid = true;
        }

        public void CertificateIsInvalid(string message)
        {
            _processedSignature.IsCertificateValid = false;
            _processedSignature.InvalidMessage = message;
        }

        public void SetSignerName(string name)
        {
            _processedSignature.SignerName = name;
        }

        public void SetSignDate(string signDate)
        {
            _processedSignature.SignDate = signDate;
        }

        /// <summary>
        /// Each call replaces the custom state with a new object built from the three values.
        /// </summary>
        public void SetCustomState(ImageSource icon, string title, string description)
        {
            _processedSignature.CustomState = new SignatureCustomState(icon, title, description);
        }

        public void SetSignerNameForeground(Color color)
        {
            _processedSignature.SignerNameForeground = color;
        }

        public void SetIssuerName(string name)
        {
            _processedSignature.Issuer = name;
        }

        /// <summary>
        /// Hands over the object the setters filled; any field never set keeps its default.
        /// </summary>
        public void ReadCompleted()
        {
            _onReadAction?.Invoke(_processedSignature);
        }

        public void SetSignerRole(string role)
        {
            _processedSignature.SignerRole = role;
        }
    }

    /// <summary>
    /// Result of a signature read. Validity starts as Invalid, so a read that never calls
    /// SignatureIsValid ends up invalid, and IsCertificateValid stays false unless
    /// CertificateIsValid runs.
    /// </summary>
    public class ProcessedSignature
    {
        public ProcessedSignature()
        {
            IsValid = SignatureCheckResult.Invalid;
        }

        public SignatureCheckResult IsValid { get; set; }

        public string InvalidMessage { get; set; }

        /// <summary>
        /// Null when the listener was never given a colour.
        /// </summary>
        public Color? SignerNameForeground { get; set; }

        public bool IsCertificateValid { get; set; }

        public string SignerName { get; set; }

        public string SignerRole { get; set; }

        public string SignDate { get; set; }

        public SignatureCustomState CustomState { get; set; }

        public string Issuer { get; set; }
    }

    /// <summary>
    /// Uses the same callback-to-object scheme as ReadSignatureListener, for imported signatures.
    /// </summary>
    public class ImportedSignatureListener : IImportedSignatureListener
    {
        private readonly Action<ProcessedImportedSignature> _onReadAction;
        private readonly ProcessedImportedSignature _processedSignature;

        public ImportedSignatureListener(Action<ProcessedImportedSignature> onReadAction)
        {
            _onReadAction = onReadAction;
            _processedSignature = new ProcessedImportedSignature();
        }

        public void SignatureIsValid()
        {
            _processedSignature.IsValid = SignatureCheckResult.Valid;
        }

        public void SignatureIsInvalid(string message)
        {
            _processedSignature.IsValid = SignatureCheckResult.Invalid;
            _processedSignature.InvalidMessage = message;
        }

        public void CertificateIsValid()
        {
            _processedSignature.IsCertificateValid = true;
        }

        /// <summary>
        /// Also overwrites any message already set by SignatureIsInvalid.
        /// </summary>
        public void CertificateIsInvalid(string message)
        {
            _processedSignature.IsCertificateValid = false;
            _processedSignature.InvalidMessage = message;
        }

        public void SetPublicKeyOid(string oid)
        {
            _processedSignature.PublicKeyOid = oid;
        }

        public void SetCadesType(CadesType cadesType)
        {
            _processedSignature.CadesType = cadesType;
        }

        public void SetCustomState(ImageSource icon, string title, string description)
        {
            _processedSignature.CustomState = new SignatureCustomState(icon, title, description);
        }

        public void SetSignerName(string name)
        {
            _processedSignature.SignerName = name;
        }

        public void SetSignDate(string signDate)
        {
            _processedSignature.SignDate = signDate;
        }

        public void SetSignerRole(string role)
        {
            _processedSignature.SignerRole = role;
        }

        public void ReadCompleted()
        {
            _onReadAction?.Invoke(_processedSignature);
        }
    }

    /// <summary>
    /// Starts as Invalid for the same reason as ProcessedSignature; it has no issuer or name colour
    /// but adds the public key OID and CAdES type.
    /// </summary>
    public class ProcessedImportedSignature
    {
        public ProcessedImportedSignature()
        {
            IsValid = SignatureCheckResult.Invalid;
        }

        public SignatureCheckResult IsValid { get; set; }

        public string InvalidMessage { get; set; }

        public bool IsCertificateValid { get; set; }

        public SignatureCustomState CustomState { get; set; }

        public string PublicKeyOid { get; set; }

        public CadesType CadesType { get; set; }

        public string SignerName { get; set; }

        public string SignDate { get; set; }

        public string SignerRole { get; set; }
    }
}
