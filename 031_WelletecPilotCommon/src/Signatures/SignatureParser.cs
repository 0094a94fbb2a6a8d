/*
 * Reports the digest and signature algorithm OIDs of a CMS signature's first signer as one string.
 */
using System.Linq;
using Org.BouncyCastle.Cms;

namespace Welletec.Pilot.Common.Signatures
{
    public class SignatureParser : ISignatureParser
    {
        private readonly byte[] _cert;

        public SignatureParser(byte[] cert)
        {
            _cert = cert;
        }

        public string GetAlgorithmOid()
        {
            // The CMS is parsed again on each call, and only the first signer is read.
            var cms = new CmsSignedData(_cert);
            var signerInformation = cms.GetSignerInfos().GetSigners().First();

            var digestAlgorithm = signerInformation.DigestAlgorithmID.Algorithm.GetID();
            var signatureAlgorithm = signerInformation.SignatureAlgorithm.Algorithm.Id;

            // The two OIDs are joined directly with no separator, so "1.2.3" and "4.5.6" give
            // "1.2.34.5.6".
            var algoOid = digestAlgorithm + signatureAlgorithm;

            return algoOid;
        }
    }
}
