/*
 * Hosts one document view at a time inside the control's grid, each built by a
 * DocumentContainerFactory created from this control's Dispatcher. Assigning ViewModel registers
 * this control as that view model's document observer, so the view model then drives it through
 * DocumentChanged and DocumentUpdated. Every DocumentChanged empties the grid, asks the factory
 * for a new view, adds it and returns its view model. The comparable overload also keeps an
 * XpsUpdateLogics baseline, which DocumentUpdated uses either to rebuild the view or to pass
 * update flags to the current model. Values from InitComparableVariables are handed to each view
 * built afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Client.Compare;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.FullscreenView;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DocumentComparer.Compare;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Sdk;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;
using UserControl = System.Windows.Controls.UserControl;

namespace Welletec.Pilot.Client.DocumentPreview
{
	public partial class Preview : UserControl, IDocumentObserver
	{
		public static readonly DependencyProperty ViewModelProperty =
			DependencyProperty.Register("ViewModel", typeof(IDocumentObservable), typeof(Preview),
				new PropertyMetadata(null, OnViewModelChanged));

		/// <summary>
		/// Only the new value is used: a null or non-observable value is ignored, and nothing is
		/// done with the previous value.
		/// </summary>
		private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var preview = (Preview)d;
			if (e.NewValue is IDocumentObservable viewModel)
			{
				viewModel.SetDocumentObserver(preview);
			}
		}

		public IDocumentObservable ViewModel
		{
			get => (IDocumentObservable)GetValue(ViewModelProperty);
			set => SetValue(ViewModelProperty, value);
		}


		/// <summary>
		/// Created once in the constructor; the same factory builds every document view this
		/// control shows.
		/// </summary>
		private readonly IDocumentContainerFactory _factory;

		public Preview()
		{
			InitializeComponent();
			_factory = new DocumentContainerFactory(new ContextDispatcher(Dispatcher));
		}

		/// <summary>
		/// Plain load: clears the grid and drops the update baseline, and returns the view's
		/// IPreviewModel without storing it in _documentModel.
		/// </summary>
		public IPreviewModel DocumentChanged(
			string fileName,
			IAnnotationProxy annotationProxy,
			IRenderHostApp renderHostApp,
			IAccessChecker accessChecker,
			IHandlerReciever handlerReciever,
			ILongProcessDialogManager longProcessDialogManager,
			ISdkRenderCommandsExtender sdkRenderCommandsExtender,
			IProjectionsRepository repository,
			IExtensionsService extensionsService,
			IDialogService dialogService)
		{
			Clear();
			_xpsUpdateLogics = null;
			return GetNewViewModel(fileName, annotationProxy, renderHostApp, accessChecker, handlerReciever, longProcessDialogManager, sdkRenderCommandsExtender, repository, extensionsService, dialogService);
			
		}

		/// <summary>
		/// Comparable load: a fresh XpsUpdateLogics is built from the displayed file and the whole
		/// file set, and later masks are computed against it. A null newDisplayFile yields a null
		/// file name.
		/// </summary>
		public IPreviewModelEx DocumentChanged(INFile newDisplayFile,
			IReadOnlyCollection<INFile> files,
			IAnnotationProxy annotationProxy,
			IRenderHostApp renderHostApp,
			IFullscreenContextStore fullscreenContextStore,
			IAccessChecker accessChecker,
			IHandlerReciever handlerReciever,
			ILongProcessDialogManager longProcessDialogManager,
			ISdkRenderCommandsExtender sdkRenderCommandsExtender,
			IProjectionsRepository repository,
			IExtensionsService extensionsService,
			IDialogService dialogService)
		{
			Clear();
			_xpsUpdateLogics = new XpsUpdateLogics(newDisplayFile, files);
			return GetNewComparableViewModel(newDisplayFile?.Name, annotationProxy, renderHostApp, fullscreenContextStore, accessChecker, handlerReciever, longProcessDialogManager, sdkRenderCommandsExtender, repository, extensionsService, dialogService);
			
		}

		private IPreviewModelEx GetNewComparableViewModel(
			string fileName,
			IAnnotationProxy annotationProxy,
			IRenderHostApp renderHostApp,
			IFullscreenContextStore fullscreenContextStore,
			IAccessChecker accessChecker,
			IHandlerReciever handlerReciever,
			ILongProcessDialogManager longProcessDialogManager,
			ISdkRenderCommandsExtender sdkRenderCommandsExtender,
			IProjectionsRepository repository,
			IExtensionsService extensionsService,
			IDialogService dialogService)
		{
			var preparedDocument = _factory.GetDocumentView(fileName, annotationProxy, renderHostApp, _compareManager, _tabProviderProvider, _tab, fullscreenContextStore, accessChecker, handlerReciever, longProcessDialogManager, sdkRenderCommandsExtender, repository, extensionsService, dialogService);
			grid.Children.Add(preparedDocument);
			// The cast uses 'as', so _documentModel becomes null if the view's model does not
			// implement IPreviewModelEx.
			_documentModel = preparedDocument.ViewModel as IPreviewModelEx;
			return _documentModel;
		}

		private IPreviewModel GetNewViewModel(string fileName, IAnnotationProxy annotationProxy, IRenderHostApp renderHostApp, IAccessChecker accessChecker, IHandlerReciever handlerReciever, ILongProcessDialogManager longProcessDialogManager, ISdkRenderCommandsExtender sdkRenderCommandsExtender,
			IProjectionsRepository repository,
			IExtensionsService extensionsService,
			IDialogService dialogService)
		{
			// No fullscreen context store is passed on this path.
			var preparedDocument = _factory.GetDocumentView(fileName, annotationProxy, renderHostApp, _compareManager, _tabProviderProvider, _tab, null, accessChecker, handlerReciever, longProcessDialogManager, sdkRenderCommandsExtender, repository, extensionsService, dialogService);
			grid.Children.Add(preparedDocument); 
			return preparedDocument.ViewModel;
		}

		public IPreviewModelEx DocumentUpdated(
			IReadOnlyList<INFile> files,
			INFile newDisplayFile,
			IAnnotationProxy annotationProxy,
			IRenderHostApp renderHostApp,
			IEnumerable<DValue> attributes,
			IFullscreenContextStore fullscreenStore,
			IAccessChecker accessChecker,
			IHandlerReciever handlerReciever,
			ILongProcessDialogManager longProcessDialogManager,
			ISdkRenderCommandsExtender sdkRenderCommandsExtender,
			IProjectionsRepository repository,
			IExtensionsService extensionsService,
			IDialogService dialogService)
		{
			// Example: a mask of UpdateDisplay plus another flag rebuilds the view, and the other
			// flag is not forwarded. A mask holding only other flags is added to the current
			// model. UpdateNone returns the current model unchanged.
			var mask = _xpsUpdateLogics.GetUpdateMask(files, newDisplayFile, attributes);
			// Tests the single UpdateDisplay bit, so it matches whether or not other bits are set.
			if ((EUpdateFlag.UpdateDisplay & mask) == EUpdateFlag.UpdateDisplay)
			{
				Clear();
				return GetNewComparableViewModel(newDisplayFile?.Name, annotationProxy, renderHostApp, fullscreenStore, accessChecker, handlerReciever, longProcessDialogManager, sdkRenderCommandsExtender, repository, extensionsService, dialogService);
			}
			
			if (mask != EUpdateFlag.UpdateNone)
			{
				_documentModel.AddUpdateMask(mask);
			}

			return _documentModel;
		}

		public void Clear(bool isClosed = false)
		{
			// Each hosted DocumentUserControl is cleared before its view model, which receives
			// isClosed. Other children are removed without this cleanup.
			foreach (var document in grid.Children.OfType<DocumentUserControl>())
			{
				document.Clear();
				document.ViewModel?.Clear(isClosed);
			}
			
			// Runs after the loop, because removing children while enumerating them would change
			// the collection being walked.
			grid.Children.Clear();
		}

		private ICompareManager _compareManager;
		private IComparableTabProvider _tabProviderProvider;
		private ITab _tab;
		private XpsUpdateLogics _xpsUpdateLogics;
		private IPreviewModelEx _documentModel;
		private IExtensionsObserver _extensionsObserver;

		/// <summary>
		/// These are read each time a view is built, so calling this after a document is shown
		/// affects only the next view.
		/// </summary>
		public void InitComparableVariables(
			ICompareManager compareManager,
			IComparableTabProvider provider,
			ITab tab)
		{
			_compareManager = compareManager;
			_tabProviderProvider = provider;
			_tab = tab;
		}

		public IExtensionsObserver ExtensionsObserver
		{
			get => _extensionsObserver;
			set
			{
				_extensionsObserver = value;
				// The factory takes the observer only while its own is null. After it holds a
				// non-null observer, later assignments change only this property.
				if (_factory.ExtensionsObserver == null)
				{
					_factory.ExtensionsObserver = _extensionsObserver;
				}
			}
		}
	}
}
