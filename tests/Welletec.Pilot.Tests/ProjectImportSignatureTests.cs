using System;
using System.IO;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Welletec.Pilot.Common.Signatures;
using Welletec.Pilot.XpsRender.Signatures;
using Xunit;

namespace Welletec.Pilot.Tests
{
    public class ProjectImportSignatureTests
    {
        // The project import matches a package's signature request to the signer of its .sig file
        // by short id: a file of two signers gives two detached signatures, each with its own id.
        [Fact]
        public void A_signature_file_of_two_signers_is_split_into_one_signature_a_signer()
        {
            var gen = new CmsSignedDataGenerator();
            for (var i = 0; i < 2; i++)
            {
                var keys = new RsaKeyPairGenerator();
                keys.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
                var pair = keys.GenerateKeyPair();
                var certGen = new X509V3CertificateGenerator();
                certGen.SetSerialNumber(BigInteger.ValueOf(i + 1));
                certGen.SetIssuerDN(new X509Name("CN=signer" + i));
                certGen.SetSubjectDN(new X509Name("CN=signer" + i));
                certGen.SetNotBefore(DateTime.UtcNow.AddDays(-1));
                certGen.SetNotAfter(DateTime.UtcNow.AddDays(1));
                certGen.SetPublicKey(pair.Public);
                var cert = certGen.Generate(new Asn1SignatureFactory("SHA256WithRSA", pair.Private));
                gen.AddSigner(pair.Private, cert, CmsSignedGenerator.DigestSha256);
                gen.AddCertificate(cert);
            }
            var detached = gen.Generate(new CmsProcessableByteArray(Encoding.ASCII.GetBytes("doc")), false);
            var attached = gen.Generate(new CmsProcessableByteArray(Encoding.ASCII.GetBytes("doc")), true);
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var sigPath = Path.Combine(dir, "doc.xps1.sig");
            var containerPath = Path.Combine(dir, "doc.p7s");
            File.WriteAllBytes(sigPath, detached.GetEncoded());
            File.WriteAllBytes(containerPath, attached.GetEncoded());

            var signatures = new ImportSignatureService().GetSignatures(new[] { sigPath, containerPath }, true);

            Assert.Equal(2, signatures.Count);
            Assert.All(signatures, s => Assert.Equal(sigPath, s.FilePath));
            Assert.Equal(2, signatures.Select(s => s.ShortSignId).Distinct().Count());
            // Each is one signer's signature alone, whose short id is the one it carries.
            Assert.All(signatures, s => Assert.Equal(s.ShortSignId, AttachedSignature.GetShortId(s.Signature)));
            Assert.All(signatures, s => Assert.Single(new CmsSignedData(Convert.FromBase64String(Encoding.ASCII.GetString(s.Signature))).GetSignerInfos().GetSigners()));
            Directory.Delete(dir, true);
        }
    }
}
