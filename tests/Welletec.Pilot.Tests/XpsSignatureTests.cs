using System;
using System.IO;
using System.IO.Packaging;
using System.Text;
using Welletec.Pilot.XpsRender.Signatures;
using Xunit;

namespace Welletec.Pilot.Tests
{
    public class XpsSignatureTests
    {
        // A stored signature: a package holding the signature part, whose root Id is the spot.
        private static byte[] SignaturePackage(string rootXml)
        {
            using (var stream = new MemoryStream())
            {
                using (var package = Package.Open(stream, FileMode.Create))
                {
                    package.CreatePart(new Uri("/other.xml", UriKind.Relative), "application/xml")
                        .GetStream().Write(Encoding.UTF8.GetBytes("<a Id=\"x\"/>"));
                    var part = package.CreatePart(new Uri("/sig/1.psdsxs", UriKind.Relative), "application/xml");
                    using (var partStream = part.GetStream())
                        partStream.Write(Encoding.UTF8.GetBytes(rootXml));
                }
                return stream.ToArray();
            }
        }

        [Fact]
        public void A_stored_signature_names_its_spot_by_the_signature_parts_root_id()
        {
            var spot = Guid.NewGuid();
            var signature = new DigitalSignature(SignaturePackage("<Signature Id=\"" + spot + "\"/>"));
            Assert.Equal(spot, signature.SpotId);
            Assert.Equal(Guid.Empty, new DigitalSignature(SignaturePackage("<Signature/>")).SpotId);
        }
    }
}
