/*
 * Implements the signature-builder contract for the viewer by forwarding loading, signing-context
 * preparation and disposal to one EmbeddedSignatureBuilder built from the given manager and
 * listener. The stream offered for checking is a separate empty in-memory stream held by this
 * object.
 */
using System;
using System.IO;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsViewer.Signature
{
    internal class ViewerSignatureBuilder : ISignatureBuilder
    {
        /// <summary>
        /// Created once per builder and never written here, so every call to GetStreamForChecking
        /// returns this same empty instance.
        /// </summary>
        private Stream _xpsStream = new MemoryStream();
        private readonly EmbeddedSignatureBuilder _embeddedBuilder;

        public ViewerSignatureBuilder(IXpsSignatureManager xpsSignatureManager, ISignaturesLoadedListener loadedListener)
        {
            _embeddedBuilder = new EmbeddedSignatureBuilder(xpsSignatureManager, loadedListener);
        }

        public void Load(DocumentContext documentContext, ISignatureChekedListener signatureChekedListener)
        {
            _embeddedBuilder.Load(documentContext, signatureChekedListener);
        }

        public void CreateContextForSigning(DocumentContext context)
        {
            _embeddedBuilder.CreateContextForSigning(context);
        }

        /// <summary>
        /// Disposes only the embedded builder; the checking stream is not closed here.
        /// </summary>
        public void Dispose()
        {
            _embeddedBuilder.Dispose();
        }

        public bool IsCorrectObject() => true;

        public int FullCount { get; }
        public int LoadedCount { get; }
        public Guid DocumentId { get; }

        public Stream GetStreamForChecking()
        {
            return _xpsStream;
        }

        public void DisposeStreamForChecking()
        {
        }
    }
}
