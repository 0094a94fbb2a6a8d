using System;
using Welletec.Pilot.Client;
using Welletec.Pilot.XpsRender.Properties;

namespace Welletec.Pilot.XpsRender.Signatures
{
    /// <summary>
    /// The signing of the shown document, as the signature view models and the preview hold it.
    /// It is given only the client's dialog service: no document nor signature request reaches it,
    /// so Sign tells the user through that service that the document was not signed. Once disposed,
    /// Sign does nothing.
    /// </summary>
    public class SignatureHandler : IDisposable
    {
        private IDialogService _dialogService;

        public SignatureHandler(IDialogService dialogService)
        {
            _dialogService = dialogService;
        }

        public void Sign()
        {
            _dialogService?.ShowError(Resources.DocumentNotSignWasErrorMessage, Resources.Sign);
        }

        public void Dispose()
        {
            _dialogService = null;
        }
    }
}
