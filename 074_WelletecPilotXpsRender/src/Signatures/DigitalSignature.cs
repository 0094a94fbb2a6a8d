using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Welletec.Pilot.XpsRender.Signatures
{
    /// <summary>
    /// One digital signature taken out of a signed document: the bytes of a package that holds its
    /// signature part (.psdsxs), the form in which the clients store it as a "PilotDigitalSignature"
    /// file and the server's update scripts read it back.
    /// </summary>
    [Serializable]
    public class DigitalSignature
    {
        private readonly byte[] _rawBytes;

        public DigitalSignature(byte[] sourseBytes)
        {
            _rawBytes = new byte[sourseBytes.Length];
            sourseBytes.CopyTo(_rawBytes, 0);
        }

        /// <summary>
        /// A copy of the stored bytes, so callers cannot change them.
        /// </summary>
        public byte[] Data
        {
            get { return (byte[])_rawBytes.Clone(); }
        }

        /// <summary>
        /// The signature spot (request) the signature fills: the Id of its signature part's root
        /// element; Guid.Empty when the part carries no Id. A package without a signature part
        /// throws.
        /// </summary>
        public Guid SpotId
        {
            get
            {
                using (var stream = new MemoryStream(_rawBytes, false))
                using (var package = Package.Open(stream, FileMode.Open, FileAccess.Read))
                {
                    var part = package.GetParts().First(p => Path.GetExtension(p.Uri.OriginalString) == ".psdsxs");
                    using (var partStream = part.GetStream())
                    using (var reader = XmlReader.Create(partStream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                    {
                        var id = XElement.Load(reader).Attribute(XName.Get("Id"));
                        return id != null ? new Guid(id.Value) : Guid.Empty;
                    }
                }
            }
        }
    }
}
