/*
 * Tests signature handling. A stored signature takes its spot id from the root Id of its signature
 * part, and a signature file round-trips through the serializer. The exporter splits each
 * signature of an XPS package into its own package with its origin and certificate. The ASN.1
 * helper and the attached-signature loader read CMS data built here with BouncyCastle.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Welletec.Pilot.Client.Xps.Signature;
using Welletec.Pilot.Common.Signatures;
using Welletec.Pilot.XpsRender.Signatures;
using Xunit;

namespace Welletec.Pilot.Tests
{
    public class XpsSignatureTests
    {
        // A stored signature: a package holding the signature part, whose root Id is the spot.
        private static byte[] SignaturePackage(string rootXml)
        {
            // The package must be disposed before ToArray, because closing it writes its parts and
            // content-type index into the stream. That is why the inner using ends first.
            using (var stream = new MemoryStream())
            {
                using (var package = Package.Open(stream, FileMode.Create))
                {
                    package.CreatePart(new Uri("/other.xml", UriKind.Relative), "application/xml")
                        .GetStream().Write(Encoding.UTF8.GetBytes("<a Id=\"x\"/>"));
                    // An unrelated part with its own Id attribute sits alongside, so the spot must
                    // come from the signature part specifically.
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

        [Fact]
        public void A_signature_file_reads_back_the_signature_it_was_written_from()
        {
            var spot = Guid.NewGuid();
            var data = SignaturePackage("<Signature Id=\"" + spot + "\"/>");

            // The serialized file is disposable, so it is read back before the using block
            // releases it. The bytes come back identical, and the spot is parsed again from them.
            using (var file = DigitalSignatureSerializer.Serialize(new DigitalSignature(data)))
            {
                var read = DigitalSignatureSerializer.Deserialize(file);
                Assert.Equal(data, read.Data);
                Assert.Equal(spot, read.SpotId);
            }
        }

        [Fact]
        public void Each_signature_of_a_document_is_exported_with_its_origin_and_certificate()
        {
            // Relationship types share this prefix. The package points to the origin part, the
            // origin to each signature part, and each signature to the certificate.
            const string rels = "http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/";
            var spots = new[] { Guid.NewGuid(), Guid.NewGuid() };
            using (var document = new MemoryStream())
            {
                using (var package = Package.Open(document, FileMode.Create))
                {
                    package.CreatePart(new Uri("/doc.xml", UriKind.Relative), "application/xml");
                    var origin = package.CreatePart(new Uri("/ds/origin.psdsor", UriKind.Relative), "application/vnd.openxmlformats-package.digital-signature-origin");
                    package.CreateRelationship(origin.Uri, TargetMode.Internal, rels + "origin");
                    var cert = package.CreatePart(new Uri("/ds/cert.cer", UriKind.Relative), "application/vnd.openxmlformats-package.digital-signature-certificate");
                    cert.GetStream().Write(new byte[] { 1, 2, 3 });
                    // Both signatures link to the same certificate part, so each exported package
                    // needs its own copy of it.
                    for (var i = 0; i < spots.Length; i++)
                    {
                        var signature = package.CreatePart(new Uri("/ds/" + i + ".psdsxs", UriKind.Relative), "application/vnd.openxmlformats-package.digital-signature-xmlsignature+xml");
                        signature.GetStream().Write(Encoding.UTF8.GetBytes("<Signature Id=\"" + spots[i] + "\"/>"));
                        signature.CreateRelationship(cert.Uri, TargetMode.Internal, rels + "certificate");
                        origin.CreateRelationship(signature.Uri, TargetMode.Internal, rels + "signature");
                    }
                }

                var exported = new DigitalSignatureExporter().ExportFromXps(document);

                Assert.Equal(spots, exported.Select(s => s.SpotId));
                // The second export holds its own signature, the shared certificate and one origin
                // relationship. The document content and the other signature are left out.
                using (var stored = Package.Open(new MemoryStream(exported[1].Data), FileMode.Open, FileAccess.Read))
                {
                    Assert.False(stored.PartExists(new Uri("/doc.xml", UriKind.Relative)));
                    Assert.False(stored.PartExists(new Uri("/ds/0.psdsxs", UriKind.Relative)));
                    Assert.True(stored.PartExists(new Uri("/ds/cert.cer", UriKind.Relative)));
                    Assert.Single(stored.GetRelationshipsByType(rels + "origin"));
                }
            }
            // A package whose signature part is not linked from an origin gives no exports.
            using (var unsigned = new MemoryStream(SignaturePackage("<Signature/>")))
                Assert.Empty(new DigitalSignatureExporter().ExportFromXps(unsigned));
        }

        // A CMS signature of "doc" by a fresh RSA key; unsigned attribute (if any) on its signer.
        private static (CmsSignedData Data, X509Certificate Cert) Cms(Org.BouncyCastle.Asn1.Cms.Attribute unsigned)
        {
            var keys = new RsaKeyPairGenerator();
            keys.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            var pair = keys.GenerateKeyPair();
            // The certificate is self-signed with the generated key and valid from a day before
            // now to a day after, so it is current when the signer uses it.
            var certGen = new X509V3CertificateGenerator();
            certGen.SetSerialNumber(BigInteger.One);
            certGen.SetIssuerDN(new X509Name("CN=tsa"));
            certGen.SetSubjectDN(new X509Name("CN=tsa"));
            certGen.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certGen.SetNotAfter(DateTime.UtcNow.AddDays(1));
            certGen.SetPublicKey(pair.Public);
            var cert = certGen.Generate(new Asn1SignatureFactory("SHA256WithRSA", pair.Private));
            var gen = new CmsSignedDataGenerator();
            // With no attribute the signer gets no unsigned attributes; otherwise the given
            // attribute is its only one.
            var table = unsigned == null ? null : new SimpleAttributeTableGenerator(new Org.BouncyCastle.Asn1.Cms.AttributeTable(new Asn1EncodableVector(unsigned)));
            gen.AddSigner(pair.Private, cert, CmsSignedGenerator.DigestSha256, new DefaultSignedAttributeTableGenerator(), table);
            // Passing true encapsulates the content, so the signed data carries the bytes of "doc"
            // for later reading.
            return (gen.Generate(new CmsProcessableByteArray(Encoding.ASCII.GetBytes("doc")), true), cert);
        }

        [Fact]
        public void The_time_stamp_certificate_is_read_from_the_signatures_time_stamp_token()
        {
            // The token's signer carries the authority's certificate in its unsigned certificate values.
            var tsaCert = Cms(null).Cert;
            var token = Cms(new Org.BouncyCastle.Asn1.Cms.Attribute(PkcsObjectIdentifiers.IdAAEtsCertValues, new DerSet(new DerSequence(tsaCert.CertificateStructure)))).Data;
            // The outer signature carries the token's ContentInfo as its signature time-stamp
            // attribute. The helper has to unpack that token to reach the certificate.
            var signature = Cms(new Org.BouncyCastle.Asn1.Cms.Attribute(PkcsObjectIdentifiers.IdAASignatureTimeStampToken, new DerSet(token.ContentInfo))).Data;
            // The helper takes the DER encoding as base64 ASCII text, not the raw bytes.
            Func<CmsSignedData, byte[]> base64 = x => Encoding.ASCII.GetBytes(Convert.ToBase64String(x.GetEncoded()));

            var helper = new Asn1Helper();
            Assert.Equal(tsaCert.GetEncoded(), helper.GetTimeStampCertificate(base64(signature)));
            // The token itself has no time-stamp attribute, so asking it for a time-stamp
            // certificate gives null.
            Assert.Null(helper.GetTimeStampCertificate(base64(token)));
        }

        [Fact]
        public void An_attached_signature_saved_as_base64_with_unix_line_ends_loads()
        {
            // InsertLineBreaks breaks the base64 with CRLF every 76 characters. Replacing these
            // with LF checks that the loader accepts Unix line ends inside the text.
            var text = Convert.ToBase64String(Cms(null).Data.GetEncoded(), Base64FormattingOptions.InsertLineBreaks).Replace("\r\n", "\n");

            Assert.True(AttachedSignature.TryLoad(Encoding.ASCII.GetBytes(text), out var signature));
            // The content is encapsulated in the signature, so the loaded signature gives back the
            // signed "doc" bytes.
            Assert.Equal("doc", Encoding.ASCII.GetString(signature.Content));
        }
    }
}
