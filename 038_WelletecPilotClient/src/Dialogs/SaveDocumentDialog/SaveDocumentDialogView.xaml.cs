using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.Client.Dialogs.SaveDocumentDialog
{
	/// <summary>
	/// Interaction logic for SaveDocumentDialogView.xaml
	/// </summary>
	public partial class SaveDocumentDialogView : DialogWindow
	{
		/// <summary>
		/// Its DataContext is expected to be a SaveDocumentDialogViewModel.
		/// </summary>
		public SaveDocumentDialogView()
		{
			InitializeComponent();
		}
	}
}
