using System;
using System.Linq;
using Welletec.Pilot.Client;
using Welletec.Pilot.XpsRender.Properties;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.Signatures
{
    /// <summary>
    /// The signing of the shown document, as the signature view models and the preview hold it.
    /// The preview hands it the shown document and its signature factory with the panel the
    /// signatures are listed in. Sign signs the document's unsigned requests the user may sign
    /// with a certificate of the user's store through XpsSignatureSettings.SignAs, takes the new
    /// signatures out with DigitalSignatureExporter (as the client's XpsDigitalSigner does) and
    /// hands them to the factory's signing listener. A failure (no document, nothing to sign, the
    /// platform's signing) is shown as it is through the dialog service. Once disposed, Sign does
    /// nothing.
    /// </summary>
    public class SignatureHandler : IDisposable
    {
        private IDialogService _dialogService;
        private DocumentContext _context;
        private ISignatureFactory _signatureFactory;
        private ISignaturesLoadedListener _loadedListener;

        public SignatureHandler(IDialogService dialogService)
        {
            _dialogService = dialogService;
        }

        public void SetDocument(DocumentContext context)
        {
            _context = context;
        }

        public void SetFactory(ISignatureFactory signatureFactory, ISignaturesLoadedListener loadedListener)
        {
            _signatureFactory = signatureFactory;
            _loadedListener = loadedListener;
        }

        public void Sign()
        {
            if (_dialogService == null)
                return;
            try
            {
                if (_context == null || _signatureFactory == null)
                    throw new InvalidOperationException(Resources.DocumentNotSignWasErrorMessage);
                var settings = new XpsSignatureSettings(_signatureFactory.GetProxy());
                var requests = _context.UseOriginalPackage(p => settings.GetSignatureDisplayParams(p))
                    .Where(s => s.CanUserSign && !s.IsSigned).ToList();
                if (requests.Count == 0)
                    throw new InvalidOperationException(Resources.DocumentNotSignWasErrorMessage);
                // A cancelled choice of certificate signs nothing.
                var certificate = new CertificateLoader().SelectCertificate();
                if (certificate == null)
                    return;
                var signed = settings.SignAs(requests, _context, certificate, false).Select(s => s.SignId).ToList();
                var signatures = new DigitalSignatureExporter().ExportFromXps(_context.GetStream(DocumentUsageArea.Signatures))
                    .Where(s => signed.Contains(s.SpotId)).ToList();
                _signatureFactory.GetSigningListener(_loadedListener)
                    .OnSigningCompleted(false, signatures, _context.GetStream(DocumentUsageArea.Signatures));
            }
            catch (Exception e)
            {
                _dialogService.ShowError(e.Message, Resources.Sign);
            }
        }

        public void Dispose()
        {
            _dialogService = null;
            _context = null;
            _signatureFactory = null;
            _loadedListener = null;
        }
    }
}
