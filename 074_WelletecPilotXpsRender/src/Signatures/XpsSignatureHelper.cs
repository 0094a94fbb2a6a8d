using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.XpsRender.External;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.Signatures
{
    /// <summary>
    /// Signature work on an XPS stream: its signature requests (definitions), merging stored
    /// signatures, removing them, signing and verifying the embedded signatures.
    /// </summary>
    public static class XpsSignatureHelper
    {
        public static void AddDefinitions(IList<XpsSignatureDefinition> signatureDefinitions, Stream xpsStream)
        {
            // Nothing to add, so the package is never opened and the stream is not touched.
            if (signatureDefinitions.Count == 0)
                return;

            using (var package = Package.Open(xpsStream, FileMode.Open, FileAccess.ReadWrite))
            using (var xpsDoc = new XpsDocument(package))
            {
                SignatureUtils.AddDefinitions(xpsDoc, signatureDefinitions.ToArray());
            }
        }

        public static SignResult MergeDigitalSignatures(IList<DigitalSignature> digitalSignatures, Stream xpsStream)
        {
            // An empty list counts as success without opening the package.
            if (digitalSignatures.Count == 0)
                return SignResult.SignedSuccessfully;

            using (var package = Package.Open(xpsStream, FileMode.Open, FileAccess.ReadWrite))
            {
                return SignatureUtils.SignPackage(package, digitalSignatures);
            }
        }

        /// <summary>
        /// True when the package held a signature request, or held no part of type
        /// application/xml once its signatures were gone.
        /// </summary>
        public static bool RemoveSignaturesAndDefinitions(Stream xpsStream)
        {
            using (var package = Package.Open(xpsStream, FileMode.Open, FileAccess.ReadWrite))
            {
                // Signatures are removed first: after the definitions change they could no longer
                // verify.
                RemoveSignatures(package);

                using (var xpsDoc = new XpsDocument(package))
                {
                    var definitions = SignatureUtils.GetSignatureDefinitions(xpsDoc).ToList();
                    var hasDigitalSignatures = package.GetParts().Any(p => p.ContentType.Equals("application/xml"));

                    SignatureUtils.RemoveSignatureDefinitions(xpsDoc);
                    return definitions.Any() || !hasDigitalSignatures;
                }
            }
        }

        public static void RemoveSignatures(Package package)
        {
            new PackageDigitalSignatureManager(package).RemoveAllSignatures();
        }

        /// <summary>
        /// Gives a package without signatures or requests the structure that signature requests
        /// are kept in (a request added and removed again), so that adding requests later does not
        /// change the signed content. A package with either is left alone.
        /// </summary>
        public static void PrepareForSignatureDefinitions(Stream xpsStream)
        {
            using (var package = Package.Open(xpsStream, FileMode.Open, FileAccess.ReadWrite))
            {
                if (new PackageDigitalSignatureManager(package).Signatures.Any() || SignatureUtils.HasSignatureRequests(package))
                    return;

                using (var xpsDoc = new XpsDocument(package))
                {
                    SignatureUtils.AddDefinitions(xpsDoc, new[]
                    {
                        new XpsSignatureDefinition
                        {
                            RequestedSigner = "emptyFix",
                            SpotId = Guid.Empty,
                            Intent = "emptyFix"
                        }
                    });
                    SignatureUtils.RemoveSignatureDefinitions(xpsDoc);
                }
            }
        }

        public static bool HasInjectedSignatures(this Package package)
        {
            return new PackageDigitalSignatureManager(package).Signatures.Count > 0;
        }

        /// <summary>
        /// Adds a signature with the given spot id to the ones the stream holds.
        /// </summary>
        public static void SignAsWithoutRequest(Stream xpsStream, X509Certificate2 certificate, out bool signed, Guid spotId)
        {
            using (var package = Package.Open(xpsStream, FileMode.Open, FileAccess.ReadWrite))
            using (var xpsDoc = new XpsDocument(package))
            {
                signed = xpsDoc.SignDigitally(certificate, true, XpsDigSigPartAlteringRestrictions.None, spotId) != null;
            }
        }

        /// <summary>
        /// Signs each given request with the certificate, the request's id as the signature's spot
        /// id (by which GetSignatureDisplayParams matches signatures to requests); the signatures
        /// the stream already holds are kept. Returns the rows of the new signatures.
        /// </summary>
        public static Collection<SignatureDisplayParams> SignRequests(IReadOnlyList<SignatureDisplayParams> signatureDisplayParams, Stream xpsStream, X509Certificate2 certificate, ISignatureProxy proxy)
        {
            var result = new Collection<SignatureDisplayParams>();
            using (var package = Package.Open(xpsStream, FileMode.Open, FileAccess.ReadWrite))
            using (var xpsDoc = new XpsDocument(package))
            {
                foreach (var request in signatureDisplayParams)
                {
                    var signature = xpsDoc.SignDigitally(certificate, true, XpsDigSigPartAlteringRestrictions.None, request.SignId);
                    var cert = new X509Certificate2(signature.SignerCertificate);
                    result.Add(new SignatureDisplayParams(request.SignId, request.CadesType, false)
                    {
                        ObsoleteCertificate = cert,
                        SignerName = proxy.GetPersonTitleForSignature(request.SignatureRequest, cert.Subject, cert.Issuer),
                        RequestedSigner = request.RequestedSigner,
                        SignerId = request.SignerId,
                        CanUserSign = false,
                        IsSigned = true,
                        IsChecking = true,
                        IsValid = SignatureCheckResult.Invalid,
                        IsAdditional = request.IsAdditional,
                        Role = request.Role,
                        SignDate = signature.SigningTime.ToLocalTime().ToString("g"),
                        UserId = request.UserId
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Verifies each signature embedded in the context's signature stream and gives the result
        /// to the listener with the request of the same id (null without one). Signatures whose ids
        /// are in skipChecking are not verified; cancellation stops between signatures.
        /// </summary>
        public static void VerifySignatures(DocumentContext context, CancellationToken token, ISignatureCheсkedListener listener,
            IList<DSignatureRequest> requests, HashSet<Guid> skipChecking)
        {
            var stream = context.GetStream(DocumentUsageArea.Signatures);
            if (stream == null || token.IsCancellationRequested)
                return;

            using (var package = Package.Open(stream, FileMode.Open, FileAccess.Read))
            using (var xpsDoc = new XpsDocument(package))
            {
                foreach (var signature in xpsDoc.Signatures)
                {
                    if (token.IsCancellationRequested)
                        return;

                    if (signature.Id.HasValue && skipChecking != null && skipChecking.Contains(signature.Id.Value))
                        continue;

                    var result = signature.Verify() == VerifyResult.Success ? SignatureCheckResult.Valid : SignatureCheckResult.Invalid;
                    var request = requests?.FirstOrDefault(r => r.Id == signature.Id);
                    listener.OnCheckedSignature(result, signature, request);
                }
            }
        }
    }
}
