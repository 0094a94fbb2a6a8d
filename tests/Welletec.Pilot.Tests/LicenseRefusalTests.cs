/*
 * Builds licence holders through LicenseHolderFactory and checks what they grant and refuse. With
 * no storage, a holder serves the free licence. A folder holding a single licence, unsigned or
 * signed with a fresh RSA key, is refused. LicenseXml serializes a LicenseData and optionally
 * appends an enveloped XML signature. Session makes a user session of a given licence type, with
 * fresh Guids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Threading.Tasks;
using System.Xml;
using Welletec.Pilot.JsonConverter;
using Welletec.Pilot.JsonConverter.PublicNamespace;
using Welletec.Pilot.LicenseCoreShared;
using Xunit;

namespace Welletec.Pilot.Tests
{
    // Holders are made as the server makes them (PilotServiceFactory.GetLicenseHolder). The licences
    // offered here are unsigned or signed by a throwaway key, so every one of them must be refused.
    public class LicenseRefusalTests
    {
        /// <summary>
        /// The licence and the holder are given the same product string, so the licence is offered
        /// for the product the holder checks.
        /// </summary>
        private const string Product = "pilot-license";

        /// <summary>
        /// licenseType is the licence type the session asks for, such as 103 or 90 below.
        /// </summary>
        private static UserSession Session(int licenseType)
            => new UserSession(Guid.NewGuid(), licenseType, Guid.NewGuid(), "host", "127.0.0.1", "user", "pos");

        private static MemoryStream LicenseXml(bool signWithForeignKey)
        {
            // The licence grants 50 seats of type 103 for a year from now, which is more than the
            // sessions asked for below.
            var data = new LicenseData(Guid.NewGuid(), new OrganizationInfo("Org", "7700000000", "addr", "mail"),
                new License(new[] { new Product(103, 50) }, DateTime.Now.AddYears(1), false, false), false, Product);
            var raw = new MemoryStream();
            data.ToXml(raw);
            if (!signWithForeignKey)
                return new MemoryStream(raw.ToArray());

            // PreserveWhitespace keeps the text exactly as loaded, so the signature covers the
            // same bytes that are saved.
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(new MemoryStream(raw.ToArray()));
            // A new 2048-bit key is generated on every call, so the signature comes from a key the
            // holder has never seen.
            var signed = new SignedXml(doc) { SigningKey = RSA.Create(2048) };
            // The empty reference with the enveloped transform signs the whole document except the
            // signature element itself, which is the usual XML-DSig enveloped form.
            var reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signed.AddReference(reference);
            signed.ComputeSignature();
            // GetXml's element belongs to a different document, so it is imported before being
            // appended as the last child of the root.
            doc.DocumentElement.AppendChild(doc.ImportNode(signed.GetXml(), true));
            var result = new MemoryStream();
            doc.Save(result);
            result.Position = 0;
            return result;
        }

        [Fact]
        public async Task Free_licence_grants_two_seats_of_type_103_and_never_types_90_or_91()
        {
            // A null storage gives the free licence. Two type-103 sessions fit, and a third one,
            // or any type-90 session, overflows.
            var holder = LicenseHolderFactory.Create((ILicenseStorage)null, Product);

            await holder.ConsumeAsync(Session(103));
            await holder.ConsumeAsync(Session(103));

            await Assert.ThrowsAsync<OverflowLicenseCountException>(() => holder.ConsumeAsync(Session(103)));
            await Assert.ThrowsAsync<OverflowLicenseCountException>(() => holder.ConsumeAsync(Session(90)));
        }

        [Fact]
        public async Task A_licence_folder_holding_only_an_unsigned_licence_refuses_every_session()
        {
            var holder = LicenseHolderFactory.Create(new List<(Stream, string)> { (LicenseXml(signWithForeignKey: false), "unsigned") }, null, null, Product);

            // No free licence stands in for it: only an empty licence folder gives the free licence.
            Assert.Empty(await holder.GetLicenseDataExAsync());
            // ThrowsAnyAsync accepts any exception type, derived types included.
            await Assert.ThrowsAnyAsync<Exception>(() => holder.ConsumeAsync(Session(103)));
        }

        [Fact]
        public async Task A_licence_signed_by_a_foreign_key_blocks_every_session_as_corrupted()
        {
            var holder = LicenseHolderFactory.Create(new List<(Stream, string)> { (LicenseXml(signWithForeignKey: true), "foreign") }, null, null, Product);

            // ThrowsAsync demands the exact type: LicenseException for a session, and
            // CheatedLicenseException for the client-update check.
            await Assert.ThrowsAsync<LicenseException>(() => holder.ConsumeAsync(Session(103)));
            await Assert.ThrowsAsync<CheatedLicenseException>(() => holder.CheckClientUpdatePermissionAsync());
            // It is the only licence held and is listed as corrupted.
            var installed = Assert.Single(await holder.GetLicenseDataExAsync());
            Assert.True(installed.IsCorrupted);
            // The licence content is still read and listed even though its signature does not
            // verify.
            Assert.NotNull(installed.LicenseData.License);
        }
    }
}
