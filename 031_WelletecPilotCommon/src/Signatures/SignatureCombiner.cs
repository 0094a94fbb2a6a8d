/*
 * Accumulates CMS signatures, added one at a time, into a single SignedData. The first signature
 * added becomes the base. Each later one is merged in, contributing its signers, certificates,
 * CRLs and attribute certificates, while the base keeps its content and remaining fields. At least
 * one AddSignature call must come before GetMergedResult.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;

namespace Welletec.Pilot.Common.Signatures
{
    public class SignatureCombiner
    {
        private CmsSignedData _currentSignedData;

        /// <summary>
        /// Each input may be Base64 text or binary DER; shortId is computed from the newly added
        /// signature's first signer, not from the merged result.
        /// </summary>
        public void AddSignature(Stream stream, out string shortId)
        {
            using (var data = new MemoryStream())
            {
                stream.CopyTo(data);

                var newSignedData = LoadCmsSignedData(data.ToArray());
                shortId = newSignedData.GetShortId();

                if (_currentSignedData is null)
                    _currentSignedData = newSignedData;
                else
                    _currentSignedData = MergeSignedData(_currentSignedData, newSignedData);
            }
        }

        public byte[] GetMergedResult()
        {
            return _currentSignedData.GetEncoded();
        }

        private static CmsSignedData MergeSignedData(CmsSignedData cms1, CmsSignedData cms2)
        {
            var signerList1 = cms1.GetSignerInfos().GetSigners();
            var signerList2 = cms2.GetSignerInfos().GetSigners();
            var signersToMerge = new SignerInformationStore(signerList1.Concat(signerList2));

            // A null selector makes a BouncyCastle store return all of its entries.
            var certificates1 = cms1.GetCertificates().EnumerateMatches(null);
            var certificates2 = cms2.GetCertificates().EnumerateMatches(null);
            var mergedCertificateStore = new CustomStore<X509Certificate>(certificates1.Concat(certificates2));

            var crls1 = cms1.GetCrls().EnumerateMatches(null);
            var crls2 = cms2.GetCrls().EnumerateMatches(null);
            var mergedCrlStore = new CustomStore<X509Crl>(crls1.Concat(crls2));

            var attrCerts1 = cms1.GetAttributeCertificates().EnumerateMatches(null);
            var attrCerts2 = cms2.GetAttributeCertificates().EnumerateMatches(null);
            var mergedAttrCertStore = new CustomStore<X509V2AttributeCertificate>(attrCerts1.Concat(attrCerts2));

            // The combined stores replace those of cms1, and the remaining fields of cms1,
            // including its encapsulated content, carry over into the result.
            var mergedSignedData = CmsSignedData.ReplaceCertificatesAndCrls(cms1, mergedCertificateStore, mergedCrlStore, mergedAttrCertStore);
            // The signer set is replaced after the certificates, so the result holds both inputs'
            // signers in order: all of cms1's signers, then all of cms2's.
            var mergedSignedDataWithSigners = CmsSignedData.ReplaceSigners(mergedSignedData, signersToMerge);

            return mergedSignedDataWithSigners;
        }

        private static CmsSignedData LoadCmsSignedData(byte[] bytes)
        {
            try
            {
                // Text is tried first; binary DER fails Base64 decoding with a FormatException and
                // is then parsed as-is.
                var base64String = System.Text.Encoding.UTF8.GetString(bytes).Trim();
                var decodedBytes = System.Convert.FromBase64String(base64String);
                return new CmsSignedData(decodedBytes);
            }
            catch (FormatException)
            {
                return new CmsSignedData(bytes);
            }
        }

        /// <summary>
        /// A minimal store over a fixed sequence: EnumerateMatches ignores the selector and returns
        /// the whole sequence.
        /// </summary>
        internal class CustomStore<T> : IStore<T>
        {
            private readonly IEnumerable<T> _certificates;

            public CustomStore(IEnumerable<T> certificates)
            {
                _certificates = certificates;
            }

            public IEnumerable<T> EnumerateMatches(ISelector<T> selector)
            {
                return _certificates;
            }
        }
    }
}
