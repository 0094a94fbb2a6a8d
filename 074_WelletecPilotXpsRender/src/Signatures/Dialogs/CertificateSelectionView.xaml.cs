/*
 * Brings the certificate selection window to the front the first time its content renders.
 */
using System.Windows;

namespace Welletec.Pilot.XpsRender.Signatures.Dialogs
{
    /// <summary>
    /// Interaction logic for CertificateSelectionView.xaml
    /// </summary>
    public partial class CertificateSelectionView
    {
        public CertificateSelectionView()
        {
            InitializeComponent();
            ContentRendered += OnContentRendered;
        }

        private void OnContentRendered(object sender, System.EventArgs e)
        {
            // Unhooking first makes this run only once; Topmost is switched on to raise the window
            // over others and then restored, so it does not stay always on top.
            ContentRendered -= OnContentRendered;
            var topmost = Topmost;
            Topmost = true;
            Activate();
            Topmost = topmost;
        }
    }
}
