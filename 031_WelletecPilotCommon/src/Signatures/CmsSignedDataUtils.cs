/*
 * Derives a short identifier for a CMS signature from its first signer's signature value.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using Org.BouncyCastle.Cms;

namespace Welletec.Pilot.Common.Signatures
{
    public static class CmsSignedDataUtils
    {
        public static string GetShortId(this CmsSignedData dataToMerge)
        {
            var signers = dataToMerge.GetSignerInfos().GetSigners();

            if (signers.Count > 0)
            {
                var signature = signers[0].GetSignature();
                // The first 8 bytes of the SHA-256 hash become 16 uppercase hex characters; when
                // there are no signers, the id is an empty string.
                using (var sha256 = SHA256.Create())
                {
                    var hashBytes = sha256.ComputeHash(signature).Take(8).ToArray();
                    return BitConverter.ToString(hashBytes).Replace("-", "");
                }
            }

            return string.Empty;
        }
    }
}
