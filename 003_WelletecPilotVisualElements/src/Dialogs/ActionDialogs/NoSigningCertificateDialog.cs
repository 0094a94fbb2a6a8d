/*
 * Supplies a dialog title taken from the localized signing-exception context resource string,
 * nothing else.
 */
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Dialogs.ActionDialogs
{
    public class NoSigningCertificateDialog : ITitleProvider
    {
        public string Title => Resources.SigningExceptionContext;
    }
}
