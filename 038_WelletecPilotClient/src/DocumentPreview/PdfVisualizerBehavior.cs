/*
 * Attaches to a Grid and shows the stream in its DocStream property as a PDF preview through a
 * PdfPreviewController. The current controller is kept as an attached Controller property on the
 * grid itself. Each time a non-null stream arrives, whether on attach or when DocStream changes,
 * the previous controller is disposed and a new one is created, initialized and sent the stream.
 * If the preview process exits with the code that signals a missing PDF reader, the grid's
 * tbAdobeReaderIsNotInstalled TextBlock is shown.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.Client.DocumentPreview
{
  public class PdfVisualizerBehavior : Behavior<Grid>
  {
    public static readonly DependencyProperty ControllerProperty = DependencyProperty.RegisterAttached("Controller", typeof (PdfPreviewController), typeof (PdfVisualizerBehavior), new PropertyMetadata((PropertyChangedCallback) null));
    public static readonly DependencyProperty DocStreamProperty = DependencyProperty.Register(nameof (DocStream), typeof (Stream), typeof (PdfVisualizerBehavior), new PropertyMetadata((object) null, new PropertyChangedCallback(PdfVisualizerBehavior.OnDocumentChanged)));

    public static PdfPreviewController GetController(DependencyObject obj) => (PdfPreviewController) obj.GetValue(PdfVisualizerBehavior.ControllerProperty);

    public static void SetController(DependencyObject obj, PdfPreviewController value) => obj.SetValue(PdfVisualizerBehavior.ControllerProperty, (object) value);

    public Stream DocStream
    {
      get => (Stream) this.GetValue(PdfVisualizerBehavior.DocStreamProperty);
      set => this.SetValue(PdfVisualizerBehavior.DocStreamProperty, (object) value);
    }

    protected override void OnAttached() => this.LoadDocument(this.DocStream);

    private static void OnDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      PdfVisualizerBehavior visualizerBehavior = (PdfVisualizerBehavior) d;
      // A change that comes before the behavior is attached is skipped here, and OnAttached loads
      // that value later.
      if (visualizerBehavior.AssociatedObject == null || e.NewValue == null)
        return;
      visualizerBehavior.LoadDocument(e.NewValue as Stream);
    }

    private void LoadDocument(Stream documentStream)
    {
      Grid hostGrid = this.AssociatedObject;
      if (hostGrid == null || documentStream == null)
        return;
      // Disposing the old controller first stops its preview process before another one is started
      // for the same grid.
      PdfPreviewController previousController = PdfVisualizerBehavior.GetController((DependencyObject) hostGrid);
      if (previousController != null)
      {
        previousController.Dispose();
        PdfVisualizerBehavior.SetController((DependencyObject) hostGrid, (PdfPreviewController) null);
      }
      PdfPreviewController controller = new PdfPreviewController();
      if (!controller.Initialize(hostGrid, (Action) (() =>
      {
        controller.Dispose();
        // The exit callback runs on a background thread, so the TextBlock is changed through the
        // grid's dispatcher.
        hostGrid.Dispatcher.BeginInvoke((Action) (() => ((TextBlock) hostGrid.FindName("tbAdobeReaderIsNotInstalled")).Visibility = Visibility.Visible));
      })))
        return;
      // The behavior disposes the caller's stream once its content has been copied to the temp
      // file.
      using (documentStream)
        controller.OpenStream(documentStream);
      // A controller that failed to initialize is never stored, so the grid keeps no controller in
      // that case.
      PdfVisualizerBehavior.SetController((DependencyObject) hostGrid, controller);
    }
  }
}
