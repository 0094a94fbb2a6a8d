/*
 * Signs XPS packages held in streams with an X.509 certificate, reads their signature definitions
 * and package signatures into display entries, and rechecks signatures that fail verification.
 * Each operation opens a System.IO.Packaging Package over the given stream, mostly wraps it in an
 * XpsDocument, and uses PackageDigitalSignatureManager to list or remove signatures. The signing
 * certificate is chosen from the current user's store on first use and cached in a field shared by
 * all signing calls. Verification runs on an in-memory copy: signatures that fail the checker are
 * retried after intent-less definitions get a placeholder intent, signatures and definitions are
 * removed, and both are written back. Person titles and sign permissions come from the injected
 * proxy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.VisualElements;
using Welletec.Pilot.XpsRender.External;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.Signatures
{
    public class XpsSignaturesHelper : IXpsSignaturesHelper
    {
        /// <summary>
        /// Cached signing certificate; null means the next read of Certificate selects one again.
        /// </summary>
        private X509Certificate2 _certificate;

        private readonly ISignatureProxy _proxy;


        /// <summary>
        /// Reading selects lazily and can throw or open a selection dialog when several
        /// certificates qualify; assigning null forces a fresh selection.
        /// </summary>
        public X509Certificate2 Certificate
        {
            get { return _certificate ?? (_certificate = SelectCertificate()); }
            set { _certificate = value; }
        }


        public ISignatureProxy Proxy
        {
            get { return _proxy; }
        }

        /// <summary>
        /// Stores the proxy as given; it is used for person titles, sign permissions and filtering
        /// of signable entries.
        /// </summary>
        public XpsSignaturesHelper(ISignatureProxy adapter)
        {
            _proxy = adapter;
        }

        /// <summary>
        /// Signs every request in the list without filtering through the proxy. A Collection
        /// argument binds to the more specific Collection overload instead, which does filter.
        /// </summary>
        public Collection<SignatureDisplayParams> SignAs(IList<SignatureDisplayParams> signatureDisplayParamses, Stream xpsStream)
        {
            return SignRequests(signatureDisplayParamses, xpsStream, Certificate);
        }

        /// <summary>
        /// Produces one signature under a fresh spot id, with no definitions involved, and returns
        /// no display entries.
        /// </summary>
        public Collection<SignatureDisplayParams> SignAsWithoutRequest(Stream xpsStream)
        {
            return SignWithoutRequests(xpsStream, Certificate);
        }

        protected Collection<SignatureDisplayParams> SignWithoutRequests(Stream xpsStream, X509Certificate2 cert)
        {
            using (Package package = Package.Open(xpsStream, FileMode.Open, FileAccess.ReadWrite))
            {
                using (XpsDocument xpsDoc = new XpsDocument(package))
                {
                    PackageDigitalSignatureManager psm = new PackageDigitalSignatureManager(package);
                    // Existing signatures are removed first, so the package ends up carrying only
                    // the new signature.
                    psm.RemoveAllSignatures();
                    var spotId = SignatureUtils.NewSpotId();
                    // The true argument embeds the certificate in the signature, and no parts are
                    // excluded from it.
                    xpsDoc.SignDigitally(cert, true, XpsDigSigPartAlteringRestrictions.None, spotId);
                    xpsDoc.Close();
                }
            }
            // Clears the cached certificate, so the next signing selects a certificate again.
            Certificate = null;
            return new Collection<SignatureDisplayParams>();
        }

        /// <summary>
        /// Replaces all signatures with one per request, each using the request's SignerId as its
        /// id, or Guid.Empty when it is null, and returns one display entry per request in request
        /// order.
        /// </summary>
        protected Collection<SignatureDisplayParams> SignRequests(IList<SignatureDisplayParams> signatureDisplayParams, Stream xpsStream, X509Certificate2 cert)
        {
            var result = new Collection<SignatureDisplayParams>();

            using (Package package = Package.Open(xpsStream, FileMode.Open, FileAccess.ReadWrite))
            {
                using (XpsDocument xpsDoc = new XpsDocument(package))
                {
                    PackageDigitalSignatureManager psm = new PackageDigitalSignatureManager(package);
                    psm.RemoveAllSignatures();
                    foreach (var request in signatureDisplayParams)
                    {
                        var signature = xpsDoc.SignDigitally(cert, true, XpsDigSigPartAlteringRestrictions.None, request.SignerId.GetValueOrDefault());
                        // This definition is only passed to the proxy to get the person title; it
                        // is never written to the document and its new SpotId is unrelated to the
                        // signature id.
                        var definition = new XpsSignatureDefinition
                        {
                            SpotId = Guid.NewGuid(),
                            RequestedSigner = request.SignerName
                        };
                        // Takes the DNS name from the subject, not the issuer, since the second
                        // argument is false.
                        var nameInfo = new X509Certificate2(signature.SignerCertificate).GetNameInfo(X509NameType.DnsName, false);
                        // Entries are marked signed and still checking; IsValid comes from an
                        // immediate Verify of the fresh signature.
                        result.Add(new SignatureDisplayParams
                        {
                            SignerId = request.SignerId,
                            Certificate = signature.SignerCertificate,
                            SignDate = signature.SigningTime.ToLocalTime().ToString("g"),
                            IsSigned = true,
                            IsChecking = true,
                            CanUserSign = false,
                            SignerName = _proxy.GetPersonTitleForSignature(definition, nameInfo, ""),
                            IsValid = signature.Verify() == VerifyResult.Success,
                            RequestedSigner = request.SignerName
                        });
                    }
                    xpsDoc.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// True when at least one certificate passes all the filters in GetCertificatesCollection.
        /// </summary>
        public static bool IsAnyCertificateAvaliable()
        {
            return GetCertificatesCollection().Count > 0;
        }

        /// <summary>
        /// With no usable certificate it throws; with exactly one it returns it without any dialog;
        /// with several it shows a single-selection dialog and throws if nothing was chosen.
        /// </summary>
        public static X509Certificate2 SelectCertificate()
        {
            var collection = GetCertificatesCollection();
            if (collection.Count == 0)
            {
                throw new CertificateNotFoundException(LocalizationResources.NoSigningCertificateAvaliable, Welletec.Pilot.VisualElements.LocalizationResources.SigningExceptionContext);
            }
            if (collection.Count == 1)
            {
                return collection[0];
            }
            collection = X509Certificate2UI.SelectFromCollection(collection, LocalizationResources.ChoosingCertificate, LocalizationResources.NeedChooseCertificate, X509SelectionFlag.SingleSelection);
            if (collection.Count == 0)
            {
                throw new NeedChooseCertificateException(LocalizationResources.NeedChooseCertificate, Welletec.Pilot.VisualElements.LocalizationResources.SigningExceptionContext);
            }
            return collection[0];
        }

        /// <summary>
        /// Builds the candidate list from the current user's personal store: certificates valid
        /// now, with the DigitalSignature key usage, and holding a private key.
        /// </summary>
        static private X509Certificate2Collection GetCertificatesCollection()
        {
            var store = new X509Store(StoreLocation.CurrentUser);

            store.Open(OpenFlags.OpenExistingOnly);
            // The collection is taken before Close, so it stays usable after the store is closed.
            X509Certificate2Collection collection = store.Certificates;
            store.Close();
            // The validOnly argument is true here, so certificates must also pass validation, not
            // only fall inside their validity period.
            collection = collection.Find(X509FindType.FindByTimeValid, DateTime.Now, true);
            collection = collection.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, false);

            // Keeps only certificates with a private key, because signing needs one.
            var collectionWithPrivateKey = new X509Certificate2Collection();
            foreach (var certificate in from X509Certificate2 cer in collection where cer.HasPrivateKey select cer)
            {
                collectionWithPrivateKey.Add(certificate);
            }
            collection = collectionWithPrivateKey;
            return collection;
        }

        /// <summary>
        /// An empty list returns at once without opening the package.
        /// </summary>
        public void AddDefinitions(IList<XpsSignatureDefinition> signatureDefinitions, Stream xpsStream)
        {
            if (signatureDefinitions.Count == 0)
                return;

            using (Package package = Package.Open(xpsStream, FileMode.Open, FileAccess.ReadWrite))
            {
                using (XpsDocument xpsDoc = new XpsDocument(package))
                {
                    SignatureUtils.AddDefinitions(xpsDoc, signatureDefinitions.ToArray());
                }
            }
        }

        /// <summary>
        /// An empty list counts as success and leaves the stream untouched; otherwise the result
        /// comes from SignatureUtils.SignPackage.
        /// </summary>
        public SignResult MergeDigitalSignatures(IList<DigitalSignature> digitalSignatures, Stream xpsStream)
        {
            if (digitalSignatures.Count == 0)
                return SignResult.SignedSuccessfully;

            using (Package package = Package.Open(xpsStream, FileMode.Open, FileAccess.ReadWrite))
            {
                return SignatureUtils.SignPackage(package, digitalSignatures);
            }
        }

        /// <summary>
        /// Removes package signatures, then signature definitions. Returns true when definitions
        /// existed before removal, or when no part has content type application/xml; for example,
        /// no definitions plus one such part gives false.
        /// </summary>
        public bool RemoveSignaturesAndDefinitions(Stream xpsStream)
        {
            using (Package package = Package.Open(xpsStream, FileMode.Open, FileAccess.ReadWrite))
            {
                // Signatures are removed before the XpsDocument is opened, so the later
                // content-type check sees the package after signature removal.
                RemoveSignatures(package);
                
                using (XpsDocument xpsDoc = new XpsDocument(package))
                {
                    // ToList captures the definitions before they are removed two lines below, so
                    // the return value reflects the earlier state.
                    var definitions = SignatureUtils.GetSignatureDefinitions(xpsDoc).ToList();

                    var hasDigitalSignatures = package.GetParts().Any(p => p.ContentType.Equals("application/xml"));

                    SignatureUtils.RemoveSignaturesDefinitions(xpsDoc);
                    return definitions.Any() || !hasDigitalSignatures;
                }
            }
        }

        /// <summary>
        /// Works on a package the caller has already opened and still owns; nothing is disposed
        /// here.
        /// </summary>
        public void RemoveSignatures(Package package)
        {
            PackageDigitalSignatureManager psm = new PackageDigitalSignatureManager(package);
            psm.RemoveAllSignatures();
        }

        /// <summary>
        /// Does nothing when the package already has signatures or signature requests. Otherwise it
        /// adds one placeholder definition with an empty spot id and removes the definitions again,
        /// so no definition from this call remains.
        /// </summary>
        public static void PrepareForSignatureDefinitions(Stream xpsStream)
        {
            using (Package package = Package.Open(xpsStream, FileMode.Open, FileAccess.ReadWrite))
            {
                var psm = new PackageDigitalSignatureManager(package);
                if (psm.Signatures.Any() || SignatureUtils.HasSignatureRequests(package))
                    return;

                using (XpsDocument xpsDoc = new XpsDocument(package))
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

        /// <summary>
        /// A null stream does nothing. The work happens on an in-memory copy, and the copy is
        /// passed on to outStream only when a signature that failed before passes after the
        /// rewrite; otherwise outStream keeps its content.
        /// </summary>
        public void VerifyAndTryToRecheckSignatures(IList<XpsSignatureDefinition> definitions, IList<DigitalSignature> signatures, Stream outStream)
        {
            if (outStream == null)
                return;

            using (MemoryStream docStream = IoUtils.CreateMemoryStream(outStream))
            {
                SignatureAndCertificateChecker cheker = new SignatureAndCertificateChecker();

                // Only definitions with a null or empty Intent count; with none of them there is
                // nothing to retry.
                var intentDefinitions = definitions.Where(d => string.IsNullOrEmpty(d.Intent)).ToList();

                if (!intentDefinitions.Any())
                    return;

                // With no failing signature the document needs no rewrite.
                var brokenSignatures = GetBrokenSignatures(docStream, cheker);

                if (!brokenSignatures.Any())
                    return;

                // Sets the placeholder intent on the caller's definition objects, and they keep it
                // even if no signature passes afterwards.
                intentDefinitions.ForEach(d => d.Intent = "<...>");

                // The order matters: everything is removed, the definitions go back with their new
                // intents, and then the caller's signatures are merged back.
                RemoveSignaturesAndDefinitions(docStream);

                AddDefinitions(definitions.ToList(), docStream);
                MergeDigitalSignatures(signatures.ToList(), docStream);

                using (var package = Package.Open(docStream, FileMode.Open, FileAccess.ReadWrite))
                {
                    using (var xpsDoc = new XpsDocument(package))
                    {
                        PackageDigitalSignatureManager psm = new PackageDigitalSignatureManager(package);

                        var xofSignatures = psm.Signatures.Select(packageDigitalSignature => new XpsDigitalSignature(packageDigitalSignature, xpsDoc)).ToList();
                        // Only signatures whose Id matched a broken one before the rewrite are
                        // checked again.
                        foreach (var xofSignature in xofSignatures.Where(s => brokenSignatures.Select(b => b.Id).Contains(s.Id)))
                        {
                            if (cheker.CheckSignature(xofSignature))
                            {
                                // The first previously broken signature that now passes causes the
                                // rewritten copy to be handed to IoUtils.CopyStream with
                                // outStream, and the method stops.
                                IoUtils.CopyStream(docStream, outStream);
                                return;
                            }
                        }
                    }
                }
            }
        }

        public bool HasSignatures(Stream xpsStream)
        {
            return HasInjectedSignatures(xpsStream);
        }

        /// <summary>
        /// Opens the package read-only and counts package signatures only; definitions without
        /// signatures give false.
        /// </summary>
        public static bool HasInjectedSignatures(Stream xpsStream)
        {
            using (Package package = Package.Open(xpsStream, FileMode.Open, FileAccess.Read))
            {
                var psm = new PackageDigitalSignatureManager(package);
                return psm.Signatures.Count > 0;
            }
        }

        public void RemoveSignatureDefinitions(XpsDocument xpsDoc)
        {
            SignatureUtils.RemoveSignatureDefinitions(xpsDoc);
        }

        /// <summary>
        /// Empty input, a null stream or a cancelled token do nothing. Entries still checking that
        /// have a matching signature become valid when the checker passes; failures are collected
        /// and retried. Entries without a matching signature stay unchanged.
        /// </summary>
        public void VerifySignatures(Collection<SignatureDisplayParams> signaturedisplayParams, Stream xpsStream, System.Threading.CancellationToken token)
        {
            if(!signaturedisplayParams.Any() || xpsStream == null || token.IsCancellationRequested)
                return;
            var cheker = new SignatureAndCertificateChecker();

            // Works on a memory copy, so the caller's stream is never written here.
            using (var ms = IoUtils.CreateMemoryStream(xpsStream))
            {
                using (var package = Package.Open(ms, FileMode.Open, FileAccess.Read))
                {
                    using (var xpsDoc = new XpsDocument(package))
                    {
                        PackageDigitalSignatureManager psm = new PackageDigitalSignatureManager(package);
                        var xopSignatures = psm.Signatures.Select(packageDigitalSignature => new XpsDigitalSignature(packageDigitalSignature, xpsDoc)).ToList();

                        if (token.IsCancellationRequested)
                            return;

                        var brokenSignatures = new List<SignatureDisplayParams>();

                        // ToList iterates over a snapshot of the collection.
                        foreach (var sd in signaturedisplayParams.ToList())
                        {
                            if (token.IsCancellationRequested)
                                return;

                            // SignerId is nullable, so a null SignerId matches no signature.
                            var xopSignature = xopSignatures.FirstOrDefault(sign => sign.Id == sd.SignerId);
                            if (xopSignature != null && sd.IsChecking)
                            {
                                if (cheker.CheckSignature(xopSignature))
                                {
                                    sd.IsValid = true;
                                    sd.IsChecking = false;
                                }
                                else
                                {
                                    brokenSignatures.Add(sd);
                                }

                                if(token.IsCancellationRequested)
                                    return;
                            }
                        }
                        // Passes the open document and the memory copy, so the retry can rewrite
                        // the copy.
                        RecheckSignaturesWithOldIntent(token, brokenSignatures, xpsDoc, ms, cheker);
                    }
                }
            }
        }

        /// <summary>
        /// Yields one entry per definition, in definition order: signed when a signature has the
        /// definition's spot id, otherwise unsigned with the proxy deciding CanUserSign. Signatures
        /// matching no definition are appended afterwards. Every signed entry starts invalid and
        /// checking, waiting for VerifySignatures.
        /// </summary>
        public Collection<SignatureDisplayParams> GetSignatureDisplayParams(Stream xpsStream)
        {
            var signatureInfoList = new Collection<SignatureDisplayParams>();
            using (var package = Package.Open(xpsStream, FileMode.Open, FileAccess.Read))
            {
                using (XpsDocument xpsDoc = new XpsDocument(package))
                {
                    var signatureDefenitions = SignatureUtils.GetSignatureDefinitions(xpsDoc);
                    var psm = new PackageDigitalSignatureManager(package);
                    var xopSignatures = psm.Signatures.Select(packageDigitalSignature => new XpsDigitalSignature(packageDigitalSignature, xpsDoc)).ToList();

                    foreach (var sd in signatureDefenitions)
                    {
                        var signature = xopSignatures.FirstOrDefault(sign => sign.Id == sd.SpotId);
                        if (signature != null)
                        {
                            // Removing the matched signature means it can serve only one
                            // definition and is left out of the pass over signatures without
                            // definitions.
                            xopSignatures.Remove(signature);
                            var cert = new X509Certificate2(signature.SignerCertificate);
                            signatureInfoList.Add(new SignatureDisplayParams
                            {
                                Certificate = cert,
                                SignerName = _proxy.GetPersonTitleForSignature(sd, cert.GetNameInfo(X509NameType.DnsName, false), ""),
                                RequestedSigner = sd.RequestedSigner,
                                CanUserSign = false,
                                IsSigned = true,
                                SignDate = signature.SigningTime.ToLocalTime().ToString("g"),
                                IsChecking = true,
                                IsValid = false,
                                SignerId = sd.SpotId,
                                Role = sd.Intent
                            });
                        } else
                        {
                            signatureInfoList.Add(new SignatureDisplayParams
                            {
                                Certificate = null,
                                SignerName = _proxy.GetPersonTitleForDefinition(sd),
                                RequestedSigner = sd.RequestedSigner,
                                CanUserSign = _proxy.CanSign(sd),
                                IsSigned = false,
                                IsValid = false,
                                IsChecking = false,
                                SignerId = sd.SpotId,
                                Role = sd.Intent
                            });
                        }
                    }
                    // Signatures left here have no definition, so they get no RequestedSigner or
                    // Role.
                    xopSignatures.ForEach(s =>
                    {
                        var cert = new X509Certificate2(s.SignerCertificate);
                        string surName = "";
                        try
                        {
                            // Takes the word between ", T=" and the next ", " in the subject; for
                            // example "CN=Ann, T=Head, O=X" gives "Head". When there is no match,
                            // the value is an empty string.
                            surName = Regex.Match(cert.Subject, @"(?<=\b, T=\b)\w+(?=\b, \b)").Groups[0].Value;
                        }
                        catch(Exception)
                        {
                        }
                        signatureInfoList.Add(new SignatureDisplayParams
                        {
                            Certificate = cert,
                            SignerName = _proxy.GetPersonTitleForSignature(null, cert.GetNameInfo(X509NameType.DnsName, false), surName),
                            SignDate = s.SigningTime.ToLocalTime().ToString("g"),
                            CanUserSign = false,
                            IsSigned = true,
                            IsChecking = true,
                            IsValid = false,
                            SignerId = s.Id
                        });
                    });
                    xpsDoc.Close();
                }
            }
            return signatureInfoList;
        }

        /// <summary>
        /// The proxy first filters which entries the current user may sign, and then only those are
        /// signed with the given certificate.
        /// </summary>
        public Collection<SignatureDisplayParams> SignAs(Collection<SignatureDisplayParams> signatureDisplayParamses, Stream xpsStream, X509Certificate2 cert)
        {
            var sdparams = _proxy.GetSignableCollection(signatureDisplayParamses);
            return SignRequests(sdparams, xpsStream, cert);
        }

        /// <summary>
        /// Uses the cached certificate, or selects one, which may throw or show a dialog.
        /// </summary>
        public Collection<SignatureDisplayParams> SignAs(Collection<SignatureDisplayParams> signatureDisplayParamses, Stream xpsStream)
        {
            return SignAs(signatureDisplayParamses, xpsStream, Certificate);
        }

        /// <summary>
        /// Opens the memory copy read-only and returns every signature the checker rejects, in
        /// package order.
        /// </summary>
        private List<XpsDigitalSignature> GetBrokenSignatures(MemoryStream docStream, SignatureAndCertificateChecker cheker)
        {
            var result = new List<XpsDigitalSignature>();
            using (var package = Package.Open(docStream, FileMode.Open, FileAccess.Read))
            {
                using (var xpsDoc = new XpsDocument(package))
                {
                    PackageDigitalSignatureManager psm = new PackageDigitalSignatureManager(package);

                    var xofSignatures = psm.Signatures.Select(packageDigitalSignature => new XpsDigitalSignature(packageDigitalSignature, xpsDoc)).ToList();

                    foreach (var sign in xofSignatures)
                    {
                        if (!cheker.CheckSignature(sign))
                            result.Add(sign);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Does nothing without broken entries or when cancelled. Without intent-less definitions,
        /// the broken entries are marked invalid and finished. Otherwise the signatures are
        /// exported, the intents set, the copy rewritten, and each broken entry rechecked by id.
        /// Cancellation leaves the remaining entries still checking.
        /// </summary>
        private void RecheckSignaturesWithOldIntent(System.Threading.CancellationToken token, List<SignatureDisplayParams> brokenSignatures, XpsDocument xpsDoc, MemoryStream docStream, SignatureAndCertificateChecker cheker)
        {
            if(!brokenSignatures.Any() || token.IsCancellationRequested)
                return;
            var defs = SignatureUtils.GetSignatureDefinitions(xpsDoc);

            var definitionsWithoutIntent = defs.Where(d => string.IsNullOrEmpty(d.Intent)).ToList();

            if (!definitionsWithoutIntent.Any())
            {
                foreach (var brokenSignature in brokenSignatures)
                {
                    brokenSignature.IsValid = false;
                    brokenSignature.IsChecking = false;
                }
                return;
            }

            var exporter = new DigitalSignatureExporter();
            // The signatures are exported before the removal below, because that removal deletes
            // them from the copy.
            var digitalSignatures = exporter.ExportFromXps(docStream);

            definitionsWithoutIntent.ForEach(d => d.Intent = "<...>");

            // Every change here stays in the memory copy; the caller's stream is not updated.
            RemoveSignaturesAndDefinitions(docStream);

            // The definitions were read before the rewrite and now carry the placeholder intent.
            AddDefinitions(defs.ToList(), docStream);
            MergeDigitalSignatures(digitalSignatures, docStream);

            using (var package = Package.Open(docStream, FileMode.Open, FileAccess.ReadWrite))
            {
                using (var doc = new XpsDocument(package))
                {
                    PackageDigitalSignatureManager psm = new PackageDigitalSignatureManager(package);

                    var xofSignatures = psm.Signatures.Select(packageDigitalSignature => new XpsDigitalSignature(packageDigitalSignature, doc)).ToList();

                    foreach (var brokenSignature in brokenSignatures)
                    {
                        if (token.IsCancellationRequested)
                            return;
                        // Finds the rebuilt signature by SignerId; the result of the check becomes
                        // the entry's final IsValid.
                        var xofSignature = xofSignatures.FirstOrDefault(sign => sign.Id == brokenSignature.SignerId);
                        if (brokenSignature != null)
                        {
                            var isValid = cheker.CheckSignature(xofSignature);
                            if (token.IsCancellationRequested)
                                return;
                            brokenSignature.IsValid = isValid;
                            brokenSignature.IsChecking = false;
                        }
                    }
                }
            }
        }

    }
}
