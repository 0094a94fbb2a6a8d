using System;
using System.Linq;
using Org.BouncyCastle.Cms;
using System.Text;
using Welletec.Pilot.XpsRender.External;

namespace Welletec.Pilot.Client.Xps.Signature
{
    class Asn1Helper : IAsn1Helper
    {
		/// <summary>
		/// The certificate of the time-stamp authority: the time-stamp token of the Base64 CMS
		/// signature's first signer that holds one, and in its unsigned attributes the first
		/// certificate; null when there is none.
		/// </summary>
		public byte[] GetTimeStampCertificate(byte[] signatureData)
		{
			var signedData = new CmsSignedData(ConvertFromBase64(signatureData));
			foreach (var signer in signedData.GetSignerInfos().GetSigners())
			{
				var token = signer.UnsignedAttributes?[Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers.IdAASignatureTimeStampToken];
				if (token == null || token.AttrValues.Count == 0)
					continue;

				var timeStamp = new CmsSignedData(token.AttrValues[0].GetEncoded());
				var signerTs = timeStamp.GetSignerInfos().GetSigners().FirstOrDefault();
				if (signerTs != null)
					return GetCertificateFromUnsignedAttributes(signerTs);
			}
			return null;
		}

		private static byte[] GetCertificateFromUnsignedAttributes(SignerInformation signerTs)
		{
			//Gets certificate from token
			if (signerTs.UnsignedAttributes != null)
			{
				var attributeTable = signerTs.UnsignedAttributes;
				if (attributeTable != null)
				{
					//Check all TS Cert value
					var attribute = attributeTable.GetAll(Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers.IdAAEtsCertValues).FirstOrDefault() as Org.BouncyCastle.Asn1.Cms.Attribute;
					// The first value of the attribute is expected to be a sequence of
					// certificates; any other type yields null.
					var res = attribute?.AttrValues.FirstOrDefault() as Org.BouncyCastle.Asn1.Asn1Sequence;
					// Only the first certificate in the sequence is returned; an empty sequence
					// gives null.
					if (res != null && res.Any())
						return res.First().GetEncoded();
				}
			}
			return null;

		}

		private static byte[] ConvertFromBase64(byte[] data)
		{
			// The bytes are decoded with the system's default ANSI code page before Base64
			// decoding, so they must hold plain Base64 text.
			return Convert.FromBase64String(Encoding.Default.GetString(data));
		}
    }
}
