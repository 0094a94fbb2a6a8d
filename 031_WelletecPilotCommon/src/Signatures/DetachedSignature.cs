/*
 * Holds one signer of a CMS signature as a standalone, content-free SignedData encoding, along
 * with the public key algorithm OID of the signer's certificate and the CAdES level inferred from
 * its unsigned attributes. Create rebuilds the structure around a single signer, re-parses it to
 * find the matching certificate, and classifies the level.
 */
using System;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Cms;
using SignedData = Org.BouncyCastle.Asn1.Cms.SignedData;
using SignerInfo = Org.BouncyCastle.Asn1.Cms.SignerInfo;
using ContentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo;

namespace Welletec.Pilot.Common.Signatures
{
    public class DetachedSignature
    {
        private DetachedSignature(byte[] encoded, string publicKeyOid, CadesType cadesType)
        {
            Encoded = encoded;
            PublicKeyOid = publicKeyOid;
            CadesType = cadesType;
        }

        public byte[] Encoded { get; }

        public string PublicKeyOid { get; }

        public CadesType CadesType { get; }

        public byte[] ToBase64()
        {
            // Returns the Base64 text of the DER encoding as ASCII bytes rather than as a string.
            return System.Text.Encoding.ASCII.GetBytes(Convert.ToBase64String(Encoded));
        }

        internal static DetachedSignature Create(SignedData signedData, SignerInfo signerInfo)
        {
            // Keeps the original digest algorithms, certificates and CRLs but only this one
            // signer, with null encapsulated content so the result is detached.
            var cleanedSignedData = new SignedData(signedData.DigestAlgorithms,
                new ContentInfo(signedData.EncapContentInfo.ContentType, null),
                signedData.Certificates,
                signedData.CRLs,
                new DerSet(signerInfo));

            var encodedSignature = new ContentInfo(CmsObjectIdentifiers.SignedData, cleanedSignedData).GetEncoded("DER");

            // Re-parsed so the BouncyCastle high-level API can match the signer to its certificate
            // by SignerID.
            var cms = new CmsSignedData(encodedSignature);
            var signer = cms.GetSignerInfos().GetSigners().First();
            var certificate = cms.GetCertificates().EnumerateMatches(signer.SignerID).FirstOrDefault();
            // An empty string when no included certificate matches the signer.
            var publicKeyOid = certificate?.CertificateStructure.SubjectPublicKeyInfo.Algorithm.Algorithm.Id ?? string.Empty;
            return new DetachedSignature(encodedSignature, publicKeyOid, GetCadesType(signer));
        }

        private static CadesType GetCadesType(SignerInformation signer)
        {
            if (signer.UnsignedAttributes == null)
                return CadesType.CadesBes;

            // Levels are tested in rising order, and each later match overwrites the earlier one:
            // a policy id alone gives CadesEpes, but a policy id plus a signature timestamp gives
            // CadesT.
            CadesType type = CadesType.CadesBes;

            bool HasAttribute(DerObjectIdentifier oid) => signer.UnsignedAttributes.GetAll(oid)?.Count > 0;

            if (HasAttribute(PkcsObjectIdentifiers.IdAAEtsSigPolicyID))
                type = CadesType.CadesEpes;

            bool hasTimestamp = HasAttribute(PkcsObjectIdentifiers.IdAASignatureTimeStampToken);
            if (hasTimestamp)
                type = CadesType.CadesT;

            // CadesC needs a timestamp plus both certificate and revocation references; with a
            // timestamp and certificate references only, the result stays CadesT.
            bool hasValidationRefs = hasTimestamp
                && HasAttribute(PkcsObjectIdentifiers.IdAAEtsCertificateRefs)
                && HasAttribute(PkcsObjectIdentifiers.IdAAEtsRevocationRefs);

            if (hasValidationRefs)
                type = CadesType.CadesC;

            bool hasValidationValues = hasValidationRefs
                && HasAttribute(PkcsObjectIdentifiers.IdAAEtsCertValues)
                && HasAttribute(PkcsObjectIdentifiers.IdAAEtsRevocationValues);

            // Without both certificate and revocation values, no X or archive level is considered.
            if (!hasValidationValues)
                return type;

            var hasEscTimestamp = HasAttribute(PkcsObjectIdentifiers.IdAAEtsEscTimeStamp);
            if (hasEscTimestamp)
                type = CadesType.CadesXLT1;

            var hasArchiveCertTimestamp = HasAttribute(PkcsObjectIdentifiers.IdAAEtsCertCrlTimestamp);
            if (hasArchiveCertTimestamp)
                type = CadesType.CadesXLT2;

            // The archive level needs an archive timestamp on top of either X-level timestamp.
            if ((hasEscTimestamp || hasArchiveCertTimestamp)
                && HasAttribute(PkcsObjectIdentifiers.IdAAEtsArchiveTimestamp))
                type = CadesType.CadesA;

            return type;
        }
    }
}
