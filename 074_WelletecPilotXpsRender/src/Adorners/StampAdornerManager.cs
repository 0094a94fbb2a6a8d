/*
 * Creates, tracks and tears down stamp adorners for the pages of a document view. Each adorner
 * gets this manager as its position listener. A move or delete therefore goes first to the tiles
 * manager, and only if that accepts the change are the tiles redrawn and the outer listener told.
 * Zoom changes from the view model are pushed to every tracked adorner. ReloadAdorners rebuilds a
 * page's adorners from their last stored rectangles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Welletec.Pilot.XpsRender.PdfStamps;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.TileRender;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.XpsRender.Adorners
{
	/// <summary>
	/// Selects the view-model layer an adorner is added to or removed from; this manager only uses
	/// Document.
	/// </summary>
	public enum AdornerLayerType
	{
		Document,
		HorizontalScrollbar,
		VerticalScrollbar
	}
	
	public class StampAdornerManager : IPdfStampsAdornerManager, IPdfStampPositionListener, IDisposable
	{
		private readonly IXpsRenderViewModel _xpsRenderViewModel;
		private readonly ITilesManager _tilesManager;
		private readonly IPdfStampPositionListener _positionListener;
		private readonly IAccessChecker _accessChecker;

		/// <summary>
		/// Every live adorner across all pages; zoom forwarding, reloading and Dispose all walk
		/// this list.
		/// </summary>
		private readonly List<StampAdorner> _adorners = new List<StampAdorner>();
		public StampAdornerManager(IXpsRenderViewModel xpsRenderViewModel, ITilesManager tilesManager, IPdfStampPositionListener stampsPositionListener, IAccessChecker accessChecker)
		{
			_xpsRenderViewModel = xpsRenderViewModel;
			_tilesManager = tilesManager;
			_positionListener = stampsPositionListener;
			_accessChecker = accessChecker;
			_xpsRenderViewModel.OnZoomChangedDirectionWatcher += OnOnZoomChangedDirectionWatcher;
		}

		private void OnOnZoomChangedDirectionWatcher(object sender, ZoomChangedDirectionWatcherEventArgs e)
		{
			foreach (var adorner in _adorners)
			{
				adorner.OnZoomChanged(e);
			}
		}

		/// <summary>
		/// Loads the page and then adds one adorner per annotation. A null or empty annotation
		/// list, or a page with no adorner layer, adds nothing. On cancellation, every adorner
		/// added by this call is removed, untracked and disposed before the exception is rethrown,
		/// so no partial set is left.
		/// </summary>
		public async Task AddStampsAsync(DocumentPageView pageView, CancellationToken cancellationToken)
		{
			var addedAdorners = new List<StampAdorner>();

			try
			{
				cancellationToken.ThrowIfCancellationRequested();
				await _tilesManager.LoadPage(pageView.PageNumber, cancellationToken);
				cancellationToken.ThrowIfCancellationRequested();
				var annots = _tilesManager.GetAnnotations(pageView.PageNumber);
				if (annots == null)
				{
					return;
				}

				if (!annots.Any())
				{
					return;
				}

				// The layer is only checked for existence; the adorners themselves are added
				// through the view model's Document layer.
				var layer = AdornerLayer.GetAdornerLayer(pageView);
				if (layer == null)
				{
					return;
				}

				cancellationToken.ThrowIfCancellationRequested();

				foreach (var pdfAnnotation in annots)
				{
					var adorner = new StampAdorner(this, _accessChecker, _xpsRenderViewModel.Zoom, pageView, pdfAnnotation);
					AddAdorner(adorner);
					addedAdorners.Add(adorner);
					_adorners.Add(adorner);
					cancellationToken.ThrowIfCancellationRequested();
				}
			}
			catch (OperationCanceledException)
			{
				foreach (var addedAdorner in addedAdorners)
				{
					RemoveAdorner(addedAdorner);
					_adorners.Remove(addedAdorner);
					addedAdorner.Dispose();
				}

				throw;
			}
		}
		
		public void ReloadAdorners(DocumentPageView pageView)
		{
			// ToList copies the matches, because the loop below removes entries from _adorners and
			// adds new ones.
			var pageAdorners = _adorners.Where(x => x.PageNumber == pageView.PageNumber).ToList();
			if (!pageAdorners.Any())
			{
				return;
			}

			foreach (var pageAdorner in pageAdorners)
			{
				RemoveAdorner(pageAdorner);
				_adorners.Remove(pageAdorner);
				pageAdorner.Dispose();
				
				// The rectangle is still readable after Dispose, which only detaches the thumb
				// handlers, so the new adorner keeps the last dragged position.
				var fzRect = pageAdorner.GetCurrentStampRectangle();
				var pdfAnnotation = new PdfAnnotation(pageAdorner.Id, fzRect);
				var newAdorner = new StampAdorner(this, _accessChecker, _xpsRenderViewModel.Zoom, pageView, pdfAnnotation);
				
				AddAdorner(newAdorner);
				_adorners.Add(newAdorner);
			}
		}

		private void RemoveAdorner(StampAdorner toRemove)
		{
			_xpsRenderViewModel.RemoveAdornerFromLayer(toRemove, AdornerLayerType.Document);
		}

		private void AddAdorner(StampAdorner toAdd)
		{
			_xpsRenderViewModel.AddAdornerToLayer(AdornerLayerType.Document, toAdd);
		}

		/// <summary>
		/// When the tiles manager returns false, the method stops here, so neither the tiles nor
		/// the outer listener see a rejected move.
		/// </summary>
		public void OnStampPositionChanged(int pageNumber, string stampId, double x, double y)
		{
			if (!_tilesManager.SetAnnotationPosition(pageNumber, stampId, x, y))
			{
				return;
			}

			_xpsRenderViewModel.DocumentViewer.UpdateTiles(true);
			_positionListener.OnStampPositionChanged(pageNumber, stampId, x, y);
		}

		public void OnStampDeleted(int pageNumber, string stampId)
		{
			if (!_tilesManager.DeleteAnnotation(pageNumber, stampId))
			{
				return;
			}

			_xpsRenderViewModel.DocumentViewer.UpdateTiles(true);
			_positionListener.OnStampDeleted(pageNumber, stampId);
		}
		
		/// <summary>
		/// Unsubscribes from zoom changes, then removes and disposes every tracked adorner and
		/// empties the list.
		/// </summary>
		public void Dispose()
		{
			_xpsRenderViewModel.OnZoomChangedDirectionWatcher -= OnOnZoomChangedDirectionWatcher;
			foreach (var adorner in _adorners)
			{
				RemoveAdorner(adorner);
				adorner.Dispose();
			}
			
			_adorners.Clear();
		}
	}
}
