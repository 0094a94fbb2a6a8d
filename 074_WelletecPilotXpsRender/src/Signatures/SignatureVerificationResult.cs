/*
 * Holds the result of verifying one file's signature as a bindable object. It also keeps the
 * tooltip for the valid-with-unknown-certificate case in step with the error message. Setting
 * ErrorMessage rewrites that tooltip's text and raises a notification for the tooltip.
 */
using Welletec.Pilot.ClientCore.Signature;
using Welletec.Pilot.SDK.Signature;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.Theme;

using Welletec.Pilot.XpsRender.Properties;


namespace Welletec.Pilot.XpsRender.Signatures
{
    public class SignatureVerificationResult : PropertyChangedBase
    {
        private ImportedSignature _importedSignatureData;
        private string _errorMessage;

        public SignatureVerificationResult(string fileName)
        {
            FileName = fileName;
            // The tooltip instance is created once with the generic text; later only its Text
            // changes.
            SignValidWithUnknownCertificateTooltip = new SuperTooltip
            {
                Icon = Icons.Instance.SignValidWithUnknownCertificateIcon,
                Text = Resources.SignIsValidUnknown
            };
        }
        public string FileName { get; }
        public SignatureVerificationStatus SignatureVerificationStatus { get; set; }
        public bool IsCertificateValid { get; set; }
        public SignatureCustomState CustomState { get; set; }
        public SuperTooltip SignValidWithUnknownCertificateTooltip { get; }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                // An unchanged value returns early and notifies nothing. Null or empty falls back
                // to the generic text, so setting "" restores SignIsValidUnknown.
                if (value == _errorMessage) return;
                _errorMessage = value;
                SignValidWithUnknownCertificateTooltip.Text = string.IsNullOrEmpty(_errorMessage) ? Resources.SignIsValidUnknown : _errorMessage;
                NotifyOfPropertyChange(nameof(SignValidWithUnknownCertificateTooltip));
            }
        }

        public ImportedSignature ImportedSignatureData
        {
            get => _importedSignatureData;
            set
            {
                // There is no equality check, so every assignment notifies, even one with the same
                // value.
                _importedSignatureData = value;
                NotifyOfPropertyChange(nameof(ImportedSignatureData));
            }
        }
    }
}
