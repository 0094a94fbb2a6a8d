/*
 * Builds the signature-handling parts for one document object. The constructor reads file storage,
 * the repository and the file-load factory from the context once. Each Get method then creates a
 * new proxy, builder, request manager or exporter around that same object. The factory also acts
 * as the data-object provider that it passes to the builder. In that role it supplies the object's
 * repository state, its file snapshots, its existing signature hashes and an XPS stream with
 * injections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.Client.Xps.Signature;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.XpsRender.External;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;
using IOrganisationUnitDialogPicker = Welletec.Pilot.ClientCore.IOrganisationUnitDialogPicker;
using IDataObject = Welletec.Pilot.SDK.IDataObject;
using FileExtensionHelper = Welletec.Pilot.Common.FileExtensionHelper;
using DataObjects = Welletec.Pilot.PluginLoader.CrossDomainObjects.DataObjects;
using ISignatureBuilder = Welletec.Pilot.XpsRender.Signatures.ISignatureBuilder;

namespace Welletec.Pilot.Client.Signature
{
    internal class PilotSignatureFactory : ISignatureFactory, IDataObjectProvider
    {
        private readonly IContextWrapper _ctx;
        private readonly IDocumentObject _obj;
        private readonly IFileStorage _fileStorage;
        private readonly IDocumentSigner _documentSigner;
        private readonly IXpsFileSaver _xpsFileSaver;
        private readonly IOrganisationUnitDialogPicker _unitDlgPicker;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly ICryptoProviderManager _cryptoProviderManager;
        private readonly IProjectionsRepository _repository;
        private readonly IFileLoadOperationFactory _fileLoadFactory;

        public PilotSignatureFactory(IContextWrapper ctx, IDocumentObject obj, IDocumentSigner documentSigner,
            IXpsFileSaver xpsFileSaver, IOrganisationUnitDialogPicker unitDlgPicker, IContextThreadDispatcher dispatcher,
            ICryptoProviderManager cryptoProviderManager = null)
        {
            _ctx = ctx;
            _obj = obj;
            _fileStorage = ctx.GetFileStorage();
            _documentSigner = documentSigner;
            _xpsFileSaver = xpsFileSaver;
            _unitDlgPicker = unitDlgPicker;
            _dispatcher = dispatcher;
            // The crypto provider manager is optional and stays null when not supplied; it is
            // passed to the builder as is.
            _cryptoProviderManager = cryptoProviderManager;

            _repository = _ctx.GetRepository();
            _fileLoadFactory = ctx.GetFileLoadOperationFactory();
        }

        public ISignatureProxy GetProxy()
        {
            return new PilotSignatureProxy(_obj, _repository.AsBackend(), _ctx.GetSettingsProvider(), _repository, _fileStorage);
        }

        public ISignatureBuilder GetBuilder(IXpsSignatureManager signatureManager, IExceptionListener exceptionListener,
                                            ISignaturesLoadedListener loadedListener)
        {
            // Only the first registered IDocumentCryptoProvider extension is used; when none is
            // registered, FirstOrDefault gives null and the builder receives null.
            var cryptoProvider = _ctx.GetExtensionsService().GetService<IDocumentCryptoProvider>().FirstOrDefault();
            // Each builder gets a new importer and a new proxy, so builders share no
            // downloaded-signature state, and the factory passes itself as the data-object
            // provider.
            return new PilotSignatureBuilder(_obj, _ctx, signatureManager, loadedListener,
                new PilotSignatureImporter(), new ExceptionInvoker(), GetProxy(), cryptoProvider, _cryptoProviderManager,
                this, _dispatcher);
        }

        public ISignatureRequestManager GetSignatureRequestManager(ISignaturesLoadedListener signaturesLoadedListener)
        {
            // The request manager is given a one-element list that holds only this factory's
            // document.
            return new PilotSignatureRequestManager(new List<IDocumentObject> { _obj }, _ctx, _unitDlgPicker, _documentSigner, _dispatcher);
        }

        public ISigningListener GetSigningListener(ISignaturesLoadedListener signaturesLoadedListener)
        {
            return new PilotSignatureExporter(_ctx, _obj, _dispatcher);
        }

        public IDataObjectProvider GetDataObjectProvider()
        {
            return this;
        }

        public async Task<MemoryStream> SaveXpsFileWithInjectionsAsync(Stream xpsStream)
        {
            var file = _obj.Files.GetDisplayedFile();
            // Injections are applied only when the displayed file has an XPS-like name, using the
            // default graphic layer option.
            if (FileExtensionHelper.IsXpsAlike(file.Name))
                return await _xpsFileSaver.SaveXpsFileWithInjectionsAsync(_obj, file, xpsStream, default(GraphicLayerOption));

            // For any other displayed file, the incoming stream is returned through
            // IoUtils.CreateMemoryStream without injections.
            return IoUtils.CreateMemoryStream(xpsStream);
        }

        public ISettingsProvider GetSettingsProvider()
        {
            return _ctx.GetSettingsProvider();
        }

        public INObject GetSoueceObject()
        {
            return _obj.DObject;
        }

        public IDataObject GetDataObject()
        {
            // Looks the object up in the repository again on each call instead of wrapping
            // _obj.DObject, so the result follows the repository's current state.
            return DataObjects.Create(_repository.GetObject(_obj.Id));
        }

        public Task<Stream> LoadDataObjectsFileAsync(Guid fileId)
        {
            var obj = _repository.GetObject(_obj.Id);
            // The list of previous snapshots plus the actual one lets a file id from any snapshot
            // resolve; for example, an id that exists only in an older snapshot is still found.
            var snapshots = obj.PreviousFileSnapshots.ToList();
            snapshots.Add(obj.ActualFileSnapshot);
            // First throws InvalidOperationException when no file in any snapshot has the
            // requested id.
            var file = snapshots.SelectMany(x => x.Files).First(x => x.Id == fileId);
            return _fileLoadFactory.LoadFileAsync(file);
        }

        public List<Md5> GetExistingSignaturesBodyForActualSnapshot()
        {
            var obj = _repository.AsBackend().GetObject(_obj.Id);
            // Signature files are recognised only by a ".sig" name suffix (EndsWith with the
            // default comparison, so case-sensitive), and only files in the actual snapshot are
            // considered.
            return obj.ActualFileSnapshot.Files.Where(x => x.Name.EndsWith(".sig")).Select(x => x.Md5).ToList();
        }
    }
}
