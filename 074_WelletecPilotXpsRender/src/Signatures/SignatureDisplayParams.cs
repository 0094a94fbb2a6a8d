using System;
using System.Security.Cryptography.X509Certificates;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;
using Welletec.Pilot.XpsRender.Properties;

namespace Welletec.Pilot.XpsRender.Signatures
{
    /// <summary>
    /// One row of the signature list: a signature request of the document (or a signature without
    /// request) with its signer, its state and whether the current user may sign it. Two rows are
    /// equal when they stand for the same request (SignId).
    /// </summary>
    public class SignatureDisplayParams
    {
        public SignatureDisplayParams(Guid signId, CadesType cadesType, bool isAdvancementRequired)
        {
            SignId = signId;
            CadesType = cadesType;
            IsAdvancementRequired = isAdvancementRequired;
        }

        public Guid SignId { get; }

        public CadesType CadesType { get; private set; }

        public bool IsAdvancementRequired { get; private set; }

        public DSignatureRequest SignatureRequest { get; set; }

        public X509Certificate2 ObsoleteCertificate { get; set; }

        public string SignerName { get; set; }

        public string RequestedSigner { get; set; }

        public Guid? SignerId { get; set; }

        public string Role { get; set; }

        public string SignDate { get; set; }

        public bool CanUserSign { get; set; }

        public bool IsSigned { get; set; }

        public bool IsChecking { get; set; }

        public SignatureCheckResult IsValid { get; set; }

        public bool IsAdditional { get; set; }

        public bool IsSdk { get; set; }

        public int UserId { get; set; }

        public Guid ObjectId { get; set; }

        public Guid? SpotId { get; set; }

        /// <summary>
        /// The provider that checks an SDK signature of the row.
        /// </summary>
        public ISignatureValidator CryptoProvider { get; set; }

        /// <summary>
        /// The text the list shows for a request not signed yet; empty once signed.
        /// </summary>
        public string NoSignText => IsSigned ? string.Empty : Resources.NoSignature;

        /// <summary>
        /// The text the list shows for a signed request; empty while unsigned.
        /// </summary>
        public string SignedText => !IsSigned ? string.Empty
            : IsChecking ? Resources.SignatureChecking
            : IsValid == SignatureCheckResult.Valid ? Resources.SignatureIsValid : string.Empty;

        /// <summary>
        /// Takes every value of the other row but its SignId.
        /// </summary>
        public void Assign(SignatureDisplayParams other)
        {
            CadesType = other.CadesType;
            IsAdvancementRequired = other.IsAdvancementRequired;
            SignatureRequest = other.SignatureRequest;
            ObsoleteCertificate = other.ObsoleteCertificate;
            SignerName = other.SignerName;
            RequestedSigner = other.RequestedSigner;
            SignerId = other.SignerId;
            Role = other.Role;
            SignDate = other.SignDate;
            CanUserSign = other.CanUserSign;
            IsSigned = other.IsSigned;
            IsChecking = other.IsChecking;
            IsValid = other.IsValid;
            IsAdditional = other.IsAdditional;
            IsSdk = other.IsSdk;
            UserId = other.UserId;
            ObjectId = other.ObjectId;
            SpotId = other.SpotId;
            CryptoProvider = other.CryptoProvider;
        }

        public override bool Equals(object obj)
        {
            return obj is SignatureDisplayParams other && other.SignId == SignId;
        }

        public override int GetHashCode()
        {
            return SignId.GetHashCode();
        }
    }
}
