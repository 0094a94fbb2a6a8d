/*
 * Holds a list of signature definitions and turns it into XML and back with XmlSerializer.
 * Serialize writes the whole object to a stream, and Deserialize reads one back from a stream.
 */
using Welletec.Pilot.DataClasses;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Welletec.Pilot.XpsRender.Signatures
{
    public class DSignatures
    {
        public List<DSignature> Definitions = new List<DSignature>();

        public void Serialize(Stream outStream)
        {
            // Disposing the writer also closes outStream, so the caller can't use that stream
            // after Serialize returns.
            using (StreamWriter sw = new StreamWriter(outStream))
            {
                XmlSerializer xs = new XmlSerializer(typeof(DSignatures));
                xs.Serialize(sw, this);
                sw.Flush();
            }
        }

        public static DSignatures Deserialize(Stream stream)
        {
            XmlSerializer xs = new XmlSerializer(typeof(DSignatures));
            return xs.Deserialize(stream) as DSignatures;
        }
    }
}
