/*
 * Signs XPS documents for signature requests and hands the new signatures to a signing listener.
 * Build writes the object's request definitions into the Signatures stream, then signs the
 * requests matching one position and role. BuildSignatureWithRequestForAllPositions instead
 * imports stored signatures and definitions into a fresh default stream and merges them. It then
 * signs every request the given positions may sign, including additional requests that have no
 * signs yet. Both paths end in SignAndSaveToDatabase, which signs through the injected settings
 * and reads the results back from the stream held by the DocumentContext.
 */
using System;
using System.Collections.Generic;
using System.IO.Packaging;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.External;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.Client.Signature
{
    class PilotSignatureSigner : PilotSignatureRequest
    {
        private readonly IFileStorage _fileStorage;
        private readonly IXpsSignatureSettings _signSettings;
        private readonly ISettingsProvider _settingsProvider;

        public PilotSignatureSigner(IXpsSignatureSettings signSettings, IModifierBackend backend, IContext context,
            IContextThreadDispatcher dispatcher, ISettingsProvider settingsProvider, IFileStorage fileStorage)
            : base(backend, context, context.GetRepository(), dispatcher)
        {
            _fileStorage = fileStorage;
            // Only signSettings is checked for null; the other dependencies are stored as given.
            _signSettings = signSettings ?? throw new ArgumentNullException(nameof(signSettings));
            _settingsProvider = settingsProvider;
        }

        internal void Build(IModifierBase modifier, DocumentContext context, IDocumentObject currentObject, INFile currentFile, IEnumerable<PositionSigner> addedOrgUnits, 
            PositionSigner signOrgUnit, ISigningListener signingListener,
            X509Certificate2 certificate, List<INFile> injectedFiles)
        {
            // Only requests whose PositionId and Role both match signOrgUnit are kept. The Where
            // is lazy, so the requests are enumerated later inside GetSignatureDefinitionToSign,
            // after the definitions have been written.
            var requests = BuildRealRequests(modifier, context, currentObject, currentFile, addedOrgUnits, injectedFiles)
                    .Where(v => v.PositionId == signOrgUnit.PositionId && v.Role == signOrgUnit.Role);

            // The object is fetched again by Id from the backend, so the definitions written next
            // come from the backend's copy rather than from the instance passed in.
            currentObject = _backend.GetDocumentObject(currentObject.Id);

            // Definitions must be in the Signatures stream before the lookup below, which reads
            // display params from that stream and matches their SignId to request Ids.
            AddDefinitions(currentObject, context);

            var signDefinitions = GetSignatureDefinitionToSign(requests, context);
            SignAndSaveToDatabase(signDefinitions, signingListener, context, certificate);
        }

        internal void BuildSignatureWithRequestForAllPositions(IModifierBase modifier, DocumentContext context, IDocumentObject currentObject, INFile currentFile,
           IEnumerable<int> positionIds, ISigningListener signingListener,
           X509Certificate2 certificate)
        {
            // Requests are gathered from every file of the object and filtered by position only,
            // not by role.
            var mappedRequests = currentObject.Files.SelectMany(f => f.SignatureRequests).Where(v => positionIds.Contains(v.PositionId)).ToList();

            var importer = new PilotSignatureImporter();
            importer.DownloadSignaturesAndDefinitions(currentObject.DObject, _context.GetFileLoadOperationFactory());

            // A new default signature stream is filled with the imported definitions and then the
            // merged signatures, in that order, before it is registered.
            var stream = context.Strategy.CreateDefaultSignatureStream(context);

            XpsSignatureHelper.AddDefinitions(importer.GetDefinitions(), stream);

            var merged = XpsSignatureHelper.MergeDigitalSignatures(importer.GetSignatures(), stream);

            // The stream is registered before the merge result is checked, so a failed merge
            // leaves it registered when the exception is thrown.
            stream.Register();

            if (!SignatureUtils.IsResultOk(merged))
                throw new SignatureException($"{Client.Properties.Resources.IncorrectDefinitionDigitalSignaturesMessage}. Error: {merged.ToString()}");

            var displaySignatureDefenitions = GetSignatureDefinitionToSign(mappedRequests, context).ToList();

            var requests = GetVirtualSignatureDisplayParams(currentObject, importer);

            var proxy = new PilotSignatureProxy(currentObject, _backend, _settingsProvider, _repository, _fileStorage);

            // Virtual params for additional requests are combined with those of the mapped
            // requests. Only params the proxy lets the given positions sign are kept.
            var displayParams = requests.Union(displaySignatureDefenitions).Where(p => proxy.CanSign(p.SignId, positionIds)).ToList();

            SignAndSaveToDatabase(displayParams, signingListener, context, certificate);
        }

        /// <summary>
        /// Every definition passed in is signed in one pass (XpsSignatureSettings.SignAs); the new
        /// signatures are read back from the signatures stream.
        /// </summary>
        internal void SignAndSaveToDatabase(IReadOnlyList<SignatureDisplayParams> signatureDefinitions, ISigningListener signingListener, 
            DocumentContext context, X509Certificate2 certificate)
        {
            // SignAs returns the signed spots and only their SignIds are kept, so the export below
            // is narrowed to signatures whose SpotId is among them.
            var signed = _signSettings.SignAs(signatureDefinitions, context, certificate, false).Select(s => s.SignId).ToList();
            var sigs = new DigitalSignatureExporter().ExportFromXps(context.GetStream(DocumentUsageArea.Signatures))
                .Where(s => signed.Contains(s.SpotId)).ToList();

            // The listener gets the false flag, the filtered signatures and the whole Signatures
            // stream.
            signingListener.OnSigningCompleted(false, sigs, context.GetStream(DocumentUsageArea.Signatures));
        }

        private IReadOnlyList<SignatureDisplayParams> GetSignatureDefinitionToSign(IEnumerable<INSignatureRequest> signaturesToSign, DocumentContext context)
        {
            var signerIds = signaturesToSign.Select(x => x.Id).ToList();

            // The package is opened over the Signatures stream and disposed after the query.
            // ToList runs inside the using, so the query finishes before the package closes.
            using (var package = Package.Open(context.GetStream(DocumentUsageArea.Signatures)))
            {
                return _signSettings.GetSignatureDisplayParams(package).Where(x => signerIds.Contains(x.SignId)).ToList();
            }
        }

        private void AddDefinitions(IDocumentObject currentFile, DocumentContext context)
        {
            // Definitions come only from the first XPS-like file, and First throws
            // InvalidOperationException if the object has none. Each request's Id becomes the
            // SpotId, which SignId is later matched against.
            var sigs = currentFile.Files.First(x => x.Name.IsXpsAlike()).SignatureRequests.Select(s => new XpsSignatureDefinition
            {
                SpotId = s.Id,
                RequestedSigner = s.RequestedSigner,
                Intent = s.Role,
            });

            // The stream is taken through ModifyStream, not the read-only GetStream, and it is
            // registered after the definitions are added.
            var st = context.ModifyStream(DocumentUsageArea.Signatures);
            XpsSignatureHelper.AddDefinitions(sigs.ToList(), st);
            st.Register();
        }
        
        private IEnumerable<SignatureDisplayParams> GetVirtualSignatureDisplayParams(IDocumentObject currentObject, IPilotSignatureImporter importer)
        {
            var proxy = new PilotSignatureProxy(currentObject, _backend, _settingsProvider, _repository, _fileStorage);

            // Only additional requests without signs, whose position currently has a person,
            // become virtual params; requests on empty positions are dropped.
            var requests = from d in importer.GetAdditionalRequests()
                           where !d.Signs.Any()
                           let states = new
                           {
                               PersonOnPosition = _backend.GetPersonOnPosition(d.PositionId),
                               SignatureRequest = d
                           }
                           where states.PersonOnPosition != null
                           select new SignatureDisplayParams(states.SignatureRequest.Id, CadesType.CadesXLT1, false)
                           {
                               // The params are marked unsigned, valid and still checking, with a
                               // CadesXLT1 type. SignerId is derived from the database id and the
                               // request's position id.
                               ObsoleteCertificate = null,
                               RequestedSigner = states.SignatureRequest.RequestedSigner,
                               SignerId = SignatureUtils.Id2Guid(_backend.GetDatabaseId(), states.SignatureRequest.PositionId),
                               CanUserSign = proxy.CanSign(states.SignatureRequest.Id),
                               IsSigned = false,
                               IsValid = SignatureCheckResult.Valid,
                               IsChecking = true,
                               Role = states.SignatureRequest.Role,
                               IsAdditional = true,
                               UserId = states.PersonOnPosition.Id != UnknownUserPosition.Id ? states.PersonOnPosition.Id : UnknownUserPosition.Id
                           };

            // ToList runs the query now, so the backend lookups and CanSign checks happen once,
            // here, rather than on every enumeration.
            return requests.ToList();
        }
    }
}
