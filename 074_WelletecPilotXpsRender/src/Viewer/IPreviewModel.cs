/*
 * Declares the preview model. It shows a DocumentContext, optionally in a given RenderMode and
 * with a callback that receives the loading Task. It reports state through INotifyPropertyChanged
 * and through events for rotation, comparison start, signing or barcodes, and saving. Hosts inject
 * collaborators through SetFactories, SetRotationSaver and the view-model properties, and manage
 * the lifecycle with Clear, settings load and save, and the scroll position methods.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.External;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Sdk;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public interface IPreviewModel : INotifyPropertyChanged
    {
        IAnnotationViewModel AnnotationViewModel { get; set; }
        ISignatureViewModel SignatureViewModel { get; set; }
        BarcodeLabelContent BarcodeLabelsContent { get; }
        event EventHandler<DocumentRotatedEventArgs> DocumentRotatedEventHandler;
        event EventHandler DocumentComparingStartedEventHandler;
        event EventHandler DocumentIsSignedOrHasBarcode;
        event EventHandler SavingChanges;
        bool IsActual { get; set; }
        bool IsReadOnly { get; set; }
        bool IsLoading { get; }
        bool IsErrorOccurred { get; }

        void AddUpdateMask(EUpdateFlag mask);
        void Show(DocumentContext context, Action<Task> loadingCallback = null);
        void Show(DocumentContext context, RenderMode renderMode, Action<Task> loadingCallback = null);
        /// <summary>
        /// Takes an already built list of FixedPage objects together with the context, instead of
        /// loading the pages from the context alone.
        /// </summary>
        void ShowPrintPreview(System.Collections.Generic.List<System.Windows.Documents.FixedPage> visuals, DocumentContext context);
        void ShowErrorMessage();
        bool IsNeedToReloadDocumentContext();
        /// <summary>
        /// Same signature as IXpsRenderViewModel.PreventChangesLost; the bringIntoView callback is
        /// optional and defaults to null.
        /// </summary>
        void PreventChangesLost(Action bringIntoView = null);
        /// <summary>
        /// isClose defaults to false when it is omitted.
        /// </summary>
        void Clear(bool isClose = false);
        void OnWindowsLocationChanged();
        void SetNodeToShow(NodePoint nodePoint);
        void AddTab(object tabItem);
        void SetTextLabels(TextLabelList list);
        void SetBarcode(string text);
        void SetRotationSaver(IRotationSaver rotationSaver);
        /// <summary>
        /// Write-only: with no getter, callers cannot read the value back through this interface.
        /// </summary>
        bool RequestTabControlExpansion { set; }
        void SetFactories(ISignatureFactory signatureFactory, IAnnotationFactory annotationFactory, IBarcodeLabelsFactory barcodeLabelsFactory, IGraphicLayerFactory graphicLayerFactory, string printTitle);
        void LoadSettings();
        void SaveSettings();
        void GoToBookmark();
        XpsRenderType RenderType { get; }
        IXpsViewerSdk XpsViewerSdk { get; }
        /// <summary>
        /// Both scroll position methods take the same ScrollPosition type; the interface separates
        /// presetting a position from applying it.
        /// </summary>
        void PresetScrollPosition(ScrollPosition scrollPosition);
        void ApplyScrollPosition(ScrollPosition scrollPosition);
        void OnSavingChanges();
        int SelectedTabIndex { get; set; }
        void SetAnnotationsFilter(string caption, string searchString);
    }
}
