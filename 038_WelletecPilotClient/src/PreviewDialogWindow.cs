/*
 * Dialog window whose template can bind a ShowPreview flag (true by default) and Scan and Open
 * commands (null by default). It looks up its own default style, and after initialization takes
 * the owner window found by LayoutHelper as its parent.
 */
using System.Windows;
using System.Windows.Input;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client
{
	public class PreviewDialogWindow : DialogWindow
	{
		public static readonly DependencyProperty ShowPreviewProperty
			= DependencyProperty.Register(nameof(ShowPreview), typeof(bool), typeof(PreviewDialogWindow),
			new PropertyMetadata(true));

		public static readonly DependencyProperty ScanCommandProperty =
			DependencyProperty.Register(nameof(ScanCommand), typeof(ICommand), typeof(PreviewDialogWindow), new PropertyMetadata(null));

		public bool ShowPreview
		{
			get => (bool) GetValue(ShowPreviewProperty);
			set => SetValue(ShowPreviewProperty, value);
		}

		public ICommand ScanCommand
		{
			get => (ICommand)GetValue(ScanCommandProperty);
			set => SetValue(ScanCommandProperty, value); 
		}

		public static readonly DependencyProperty OpenCommandProperty =
			DependencyProperty.Register(nameof(OpenCommand), typeof(ICommand), typeof(PreviewDialogWindow), new PropertyMetadata(null));

		public ICommand OpenCommand
		{
			get => (ICommand)GetValue(OpenCommandProperty); 
			set => SetValue(OpenCommandProperty, value); 
		}

		static PreviewDialogWindow()
		{
			// Makes WPF resolve the default style keyed by this type instead of DialogWindow's.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(PreviewDialogWindow), new FrameworkPropertyMetadata(typeof(PreviewDialogWindow)));
		}

		protected override void OnInitialized(System.EventArgs e)
		{
			base.OnInitialized(e);
			// Base initialization runs first, so the parent is set only after the window is
			// initialized.
			SetParentWindow(LayoutHelper.GetOwnerWindow());
		}
	}
}
