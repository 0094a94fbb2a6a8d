/*
 * Splits Base64-encoded CMS signed data that has several signers into one CMS object per signer.
 * Load decodes the data and keeps it, and Split needs a successful parse first. For each signer,
 * Split keeps only that signer's certificate chain, found by walking issuer names, and the CRLs
 * issued by certificates in that chain. Attribute certificates are copied unchanged into every
 * result.
 */
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Common.Signatures
{
    public class SignatureSplitter
    {
        private CmsSignedData _cms;

        /// <summary>
        /// Returns true only when more than one signer is present, and false on any decode or parse
        /// error. _cms is assigned before the signers are counted, so single-signer data is still
        /// loaded.
        /// </summary>
        public bool Load(byte[] bytes)
        {
            try
            {
                var decoded = Base64.Decode(bytes);
                _cms = new CmsSignedData(decoded);
                var signers = _cms.GetSignerInfos().GetSigners();
                return signers.Count > 1;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public IList<CmsSignedData> Split()
        {
            if (_cms == null) throw new Exception("SignatureSplitter is not loaded.");
            var cmsDataList = new List<CmsSignedData>();
            var signers = _cms.GetSignerInfos().GetSigners().Cast<SignerInformation>().ToList();
            var certificates = _cms.GetCertificates().EnumerateMatches(null).Cast<X509Certificate>().ToList();
            var crls = _cms.GetCrls().EnumerateMatches(null).Cast<X509Crl>().ToList();
            var certificateAttributes = _cms.GetAttributeCertificates().EnumerateMatches(null).Cast<X509V2AttributeCertificate>().ToList();
            foreach (var signer in signers)
            {
                // A store holding only the current signer replaces the signer set of the copy.
                var store = new SignerInformationStore(new[] { signer });
                var signerCerts = FindSignerCertificates(signer, certificates);
                var customCertStore = new SignatureCombiner.CustomStore<X509Certificate>(signerCerts);
                var signerCrls = FindSignerCrls(signerCerts, crls);
                var customCrlStore = new SignatureCombiner.CustomStore<X509Crl>(signerCrls);
                var customCertificateAttributeStore = new SignatureCombiner.CustomStore<X509V2AttributeCertificate>(certificateAttributes);
                // Certificates and CRLs are replaced first and the signers second, and each call
                // returns a new CmsSignedData.
                var cmsOneSigner = CmsSignedData.ReplaceCertificatesAndCrls(_cms, customCertStore, customCrlStore, customCertificateAttributeStore);
                var oneSignerCmsSigned = CmsSignedData.ReplaceSigners(cmsOneSigner, store);

                cmsDataList.Add(oneSignerCmsSigned);
            }

            return cmsDataList;
        }

        private static IList<X509Crl> FindSignerCrls(IEnumerable<X509Certificate> signerCerts, IEnumerable<X509Crl> crls)
        {
            // A CRL is kept when its issuer name equals the subject of any certificate in the
            // signer's chain.
            return crls.Where(x => signerCerts.Any(y => y.SubjectDN.Equivalent(x.IssuerDN))).ToList();
        }

        private static IList<X509Certificate> FindSignerCertificates(SignerInformation signer, IEnumerable<X509Certificate> certs)
        {
            var result = new List<X509Certificate>();
            // The walk starts from the certificate matching SignerID and follows issuer names
            // upward. It stops at a self-signed certificate or when no issuer is found. The
            // Contains check stops it from looping on a name cycle, and the result is empty when
            // the signer's certificate is absent.
            var signerCert = certs.FirstOrDefault(x => signer.SignerID.Match(x));
            if (signerCert != null)
            {
                result.Add(signerCert);
                X509Certificate currentCert = signerCert;
                while (currentCert != null && !IsSelfSigned(currentCert))
                {
                    var issuerCert = certs.FirstOrDefault(x => x.SubjectDN.Equivalent(currentCert.IssuerDN) && !result.Contains(x));
                    if (issuerCert != null)
                    {
                        result.Add(issuerCert);
                    }
                    currentCert = issuerCert;
                }
            }
            return result;
        }

        private static bool IsSelfSigned(X509Certificate cert)
        {
            // A certificate counts as self-signed by name equality alone; its signature is not
            // checked.
            return cert.SubjectDN.Equivalent(cert.IssuerDN);
        }
    }
}
