/*
 * Code-behind for the imported signature status window that only loads its XAML content.
 */
using System.Windows;
using Welletec.Pilot.XpsRender.Properties;

namespace Welletec.Pilot.XpsRender.Signatures.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для ImportedSignatureStatusView.xaml
    /// </summary>
    public partial class ImportedSignatureStatusView
    {
        public ImportedSignatureStatusView()
        {
            InitializeComponent();
           
        }
    }
}
