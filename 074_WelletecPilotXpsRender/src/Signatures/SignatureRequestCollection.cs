/*
 * Reads and writes a list of signature requests as XML. The root element is DSignatures, and each
 * request is a DSignature element inside Definitions.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.XpsRender.Signatures
{
	[XmlRoot("DSignatures")]
	public class SignatureRequestCollection 
	{
		[XmlArray("Definitions")]
		[XmlArrayItem("DSignature", Type = typeof (DSignatureRequest))]
		public List<DSignatureRequest> Requests = new List<DSignatureRequest>();

		public void Serialize(Stream outStream)
		{
			// Disposing the writer also closes outStream, so the caller cannot use that stream
			// afterwards.
			using (var sw = new StreamWriter(outStream))
			{
				var serializer = new XmlSerializer(typeof(SignatureRequestCollection));
				serializer.Serialize(sw, this);
				sw.Flush();
			}
		}

		public static SignatureRequestCollection Deserialize(Stream stream)
		{
			var serializer = new XmlSerializer(typeof(SignatureRequestCollection));
			return serializer.Deserialize(stream) as SignatureRequestCollection;
		}
	}

}
