/*
 * Builds the list of signature entries shown for an XPS package and signs selected entries.
 * GetSignatureDisplayParams merges requested signatures, both those defined in the XPS document
 * and additional ones read from a separate package part, with the package's digital signatures: a
 * request with a matching signature id becomes a signed entry, one without becomes an unsigned
 * entry, and signatures matched by no request are appended last. Person names, signer ids and
 * signing rights come from the signature proxy. SignAs optionally refreshes the object's
 * signatures through the proxy, then signs into a writable stream of the document context and
 * registers that stream.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.XpsRender.External;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Properties;

namespace Welletec.Pilot.XpsRender.Signatures
{
    public class XpsSignatureSettings : IXpsSignatureSettings
    {
        /// <summary>
        /// Supplies person titles, signer ids, signing permission and position holders for every
        /// entry built here.
        /// </summary>
        private readonly ISignatureProxy _proxy;

        public ISignatureProxy Proxy
        {
            get { return _proxy; }
        }

        public XpsSignatureSettings(ISignatureProxy adapter)
        {
            _proxy = adapter;
        }

        public Collection<SignatureDisplayParams> GetSignatureDisplayParams(Package package)
        {
            try
            {
                var signatureInfoList = new Collection<SignatureDisplayParams>();
                using (var xpsDoc = new XpsDocument(package))
                {
                    List<DSignatureRequest> list = SignatureUtils.GetSignatureDefinitions(xpsDoc).Select(d=>d.ToDSignatureRequest()).ToList();

                    List<DSignatureRequest> additionalSignatures = GetAdditionalRequests(package);
                    var manager = new PackageDigitalSignatureManager(package);
                    // Kept as a mutable list so matched signatures can be removed; whatever
                    // remains after the loop had no request.
                    var signatures = manager.Signatures.Select(packageDigitalSignature => new XpsDigitalSignature(packageDigitalSignature, xpsDoc)).ToList();

                    // Additional requests are enumerated after the document's own definitions, so
                    // their entries come after them in the result.
                    foreach (DSignatureRequest signatureRequest in list.Concat(additionalSignatures))
                    {
                        // Only the first signature with the request's id is used; a second
                        // signature with the same id stays in the list and is later added as
                        // unmatched.
                        XpsDigitalSignature xpsDigitalSignature = signatures.FirstOrDefault(sign => sign.Id == signatureRequest.Id);
                        if (xpsDigitalSignature != null)
                        {
                            // Removing it keeps one signature from matching a second request and
                            // from being listed again as unmatched.
                            signatures.Remove(xpsDigitalSignature);
                            var obsoleteCertificate = new X509Certificate2(xpsDigitalSignature.SignerCertificate);
                            // Signed entries are marked IsChecking with IsValid set to Invalid;
                            // UserId is looked up only when PositionId is not -1, otherwise it is
                            // -1.
                            signatureInfoList.Add(new SignatureDisplayParams(signatureRequest.Id, CadesType.Unknown, false)
                            {
                                ObsoleteCertificate = obsoleteCertificate,
                                SignerName = _proxy.GetPersonTitleForSignature(signatureRequest, obsoleteCertificate.Subject, obsoleteCertificate.Issuer),
                                RequestedSigner = signatureRequest.RequestedSigner,
                                SignerId = _proxy.GetSignerId(signatureRequest.Id),
                                CanUserSign = false,
                                IsSigned = true,
                                IsAdditional = signatureRequest.IsAdditional,
                                IsChecking = true,
                                IsValid = SignatureCheckResult.Invalid,
                                Role = signatureRequest.Role,
                                SignDate = xpsDigitalSignature.SigningTime.ToLocalTime().ToString("g"),
                                UserId = signatureRequest.PositionId != -1 ? _proxy.GetPersonOnPosition(signatureRequest.PositionId) : -1
                            });
                        }
                        else
                        {
                            // Unsigned entries take CanUserSign from the proxy for the request id,
                            // whereas signed entries are always false.
                            signatureInfoList.Add(new SignatureDisplayParams(signatureRequest.Id, CadesType.Unknown, false)
                            {
                                ObsoleteCertificate = null,
                                SignerName = _proxy.GetPersonTitleForDefinition(signatureRequest),
                                RequestedSigner = signatureRequest.RequestedSigner,
                                SignerId = _proxy.GetSignerId(signatureRequest.Id),
                                IsAdditional = signatureRequest.IsAdditional,
                                CanUserSign = _proxy.CanSign(signatureRequest.Id),
                                IsSigned = false,
                                IsValid = SignatureCheckResult.Invalid,
                                IsChecking = false,
                                Role = signatureRequest.Role,
                                UserId = signatureRequest.PositionId != -1 ? _proxy.GetPersonOnPosition(signatureRequest.PositionId) : -1
                            });
                        }
                    }

                    // Leftover signatures get entries without role, requested signer, signer id or
                    // UserId, and a fresh Guid when the signature has no id.
                    signatures.ForEach(s =>
                    {
                        var cert = new X509Certificate2(s.SignerCertificate);
                        cert.GetNameInfo(X509NameType.DnsName, false);
                        signatureInfoList.Add(new SignatureDisplayParams(s.Id ?? Guid.NewGuid(), CadesType.Unknown, false)
                        {
                            ObsoleteCertificate = cert,
                            SignerName = _proxy.GetPersonTitleForSignature((XpsSignatureDefinition)null, cert.Subject, cert.Issuer),
                            CanUserSign = false,
                            IsSigned = true,
                            IsChecking = true,
                            SignDate = s.SigningTime.ToLocalTime().ToString("g"),
                            IsValid = SignatureCheckResult.Invalid
                        });
                    });

                }
                return signatureInfoList;
            }
            catch (Exception exception)
            {
                // Any failure while reading, whether opening the document, parsing definitions,
                // loading certificates or calling the proxy, is rethrown as SignatureException
                // with the original as inner exception.
                throw new SignatureException(Resources.ErrorReadingSignatures, exception);
            }
        }

        public Collection<SignatureDisplayParams> SignAs(IReadOnlyList<SignatureDisplayParams> signatureDisplayParams, DocumentContext context, X509Certificate2 cert, bool actualizeSignatures)
        {
            // The proxy refresh happens before the signing stream is taken, so signing works on
            // the refreshed state.
            if (actualizeSignatures)
            {
                _proxy.ActualizeSignaturesInObject();
            }

            // The stream is registered only after SignRequests returns, so an exception while
            // signing leaves it unregistered.
            var stream = context.ModifyStream(DocumentUsageArea.Signatures);
            var results = XpsSignatureHelper.SignRequests(signatureDisplayParams, stream, cert, _proxy);
            stream.Register();
            return results;
        }

        /// <summary>
        /// Builds one entry for a single signature in the same way as GetSignatureDisplayParams:
        /// with a request it uses the request's id and data, without one the signature id or a new
        /// Guid. Unlike there, the request entry sets no IsAdditional or UserId, and the
        /// request-less entry has IsChecking false and leaves IsValid at its default.
        /// </summary>
        public SignatureDisplayParams CreateNewSignatureDisplayParam(XpsDigitalSignature signature, DSignatureRequest request)
        {
            var cert = new X509Certificate2(signature.SignerCertificate);
            if (request != null)
                return new SignatureDisplayParams(request.Id, CadesType.Unknown, false)
                {
                    ObsoleteCertificate = cert,
                    SignerName = _proxy.GetPersonTitleForSignature(request, cert.Subject, cert.Issuer),
                    RequestedSigner = request.RequestedSigner,
                    SignerId = _proxy.GetSignerId(request.Id),
                    CanUserSign = false,
                    IsSigned = true,
                    IsChecking = true,
                    IsValid = SignatureCheckResult.Invalid,
                    Role = request.Role,
                    SignDate = signature.SigningTime.ToLocalTime().ToString("g")
                };

            return new SignatureDisplayParams(signature.Id ?? Guid.NewGuid(), CadesType.Unknown, false)
            {
                ObsoleteCertificate = cert,
                SignerName = _proxy.GetPersonTitleForSignature((XpsSignatureDefinition)null, cert.Subject, cert.Issuer),
                CanUserSign = false,
                IsSigned = true,
                IsChecking = false,
                SignDate = signature.SigningTime.ToLocalTime().ToString("g")
            };
        }

        /// <summary>
        /// Reads extra signature requests from a definitions part found by a fixed id, part path
        /// and content type; when the part is absent the result is an empty list rather than an
        /// error.
        /// </summary>
        public static List<DSignatureRequest> GetAdditionalRequests(Package package)
        {
            List<DSignatureRequest> result;
            using (Stream reader = XpsTools.GetStreamInPackage(package, "urn:uuid:B67953FC-E7D6-4CC6-8B85-F885501E2425", "/Definitions.xml", "application/x-welletec.definitions+xml", false))
            {
                if (reader == null)
                {
                    return new List<DSignatureRequest>();
                }
                // Only the Requests list of the deserialized collection is kept, and the stream is
                // disposed before it is returned.
                result = SignatureRequestCollection.Deserialize(reader).Requests;
            }
            return result;
        }
    }
}
