/*
 * Draws one page as a single full-page tile image fetched from an ITilesManager, and replaces it
 * when the scaled page height changes. UpdateCanvasAsync stores the view through ChangePageView,
 * which caps the tile scale at 1. UpdateCanvas then snapshots the children, builds the tile and
 * queues LoadTile on the thread pool, while a background thread waits for LoadTile's event before
 * removing the snapshot. A counter under _batchLock keeps the manager's CanDispose false while any
 * update is still loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace Welletec.Pilot.XpsRender.TileRender
{
    class CanvasImagePageMaker : ICanvasMaker
    {
        private int _pageNumber;
        private double _rScale;
        private readonly ITilesManager _tilesManager;
        private readonly FixedPage _fixedPage;
        private readonly ICanvas _canvas;
        /// <summary>
        /// Tile last requested; CheckNeedDisplay compares its height with the current scaled height
        /// to decide whether to redraw.
        /// </summary>
        private Tile _backgroundTile;
        private int _pageScaledWidth;
        private int _pageScaledHeight;
        private readonly object _batchLock = new object();
        /// <summary>
        /// Number of updates whose tile hasn't finished loading; read and written only under
        /// _batchLock.
        /// </summary>
        private int _pendingBatches;

        public CanvasImagePageMaker(ITilesManager tilesManager, FixedPage fixedPage, ICanvas canvas)
        {
            _tilesManager = tilesManager;
            _fixedPage = fixedPage;
            _canvas = canvas;
        }

        internal CanvasImagePageMaker(ITilesManager tilesManager, FixedPage fixedPage, ICanvas canvas, double maxQuality)
        {
            _tilesManager = tilesManager;
            _fixedPage = fixedPage;
            _canvas = canvas;
        }

        private void UpdateCanvas()
        {
            if (_tilesManager == null) 
                return;
            if (!CheckNeedDisplay(_backgroundTile)) 
                return;

            var childrenToRemove = _canvas.GetChilds().Cast<object>()
                .Select(child => child as UIElement).ToList();
           
            _backgroundTile = new Tile
            {
                Height = _pageScaledHeight, 
                Width = _pageScaledWidth, 
                Left = 0, Top = 0, 
                PageNum = _pageNumber, 
                Scale = _rScale
            };

            // Called on the caller's thread, before the pool work item runs GetPage.
            _tilesManager.LoadPage(_pageNumber, true);
            // CanDispose stays false from the first pending update until the last one completes,
            // so overlapping updates keep the manager marked as not disposable while any tile
            // loads.
            lock (_batchLock)
            {
                _pendingBatches++;
                _tilesManager.CanDispose = false;
            }

            var locks = new WaitHandle[]
                {
                    new AutoResetEvent(false),
                };

            ThreadPool.QueueUserWorkItem(LoadTile, new object[]
                { 
                    _backgroundTile,
                    locks[0]
                });

            var tileThread = new Thread(() =>
            {
                WaitHandle.WaitAll(locks);
                // Only the last pending update allows disposal again.
                lock (_batchLock)
                {
                    if (--_pendingBatches == 0)
                        _tilesManager.CanDispose = true;
                }
                // SystemIdle delays removing the old children until the dispatcher is otherwise
                // idle; by then LoadTile has added the new tile synchronously.
                _canvas.GetDispatcher().BeginInvoke(System.Windows.Threading.DispatcherPriority.SystemIdle,
                    new Action(() =>
                    {
                        foreach (var child in childrenToRemove)
                           _canvas.GetChilds().Remove(child);
                        childrenToRemove.Clear();
                    }));
            })
            {
                    IsBackground = true,
                    Name = GetType().Name
            };
            tileThread.Start();
        }

        public System.Threading.Tasks.Task UpdateCanvasAsync(int pageNum, int topOffset, int leftOffset, Size fittableSize, double scale, int pageScaledWidth, int pageScaledHeight, bool needDelete)
        {
            ChangePageView(pageNum, topOffset, leftOffset, fittableSize, scale, pageScaledWidth, pageScaledHeight, needDelete);
            UpdateCanvas();
            return System.Threading.Tasks.Task.FromResult(0);
        }

        private void LoadTile(object address)
        {
            var arguments = address as object[];
            if (arguments == null) return;
            try
            {
                var tile = arguments[0] as Tile;
                
                // The tile's Image is set here on the pool thread and read on the UI thread inside
                // the Invoke below.
                var bitmapSource = _tilesManager.GetPage(tile, false);
                tile.Image = bitmapSource;

                _canvas.GetDispatcher().Invoke(DispatcherPriority.Send, new Action(() =>
               {
                   // Dividing by the tile scale brings the canvas back to page size: an image 408
                   // units wide at scale 0.5 gives an 816-wide canvas.
                   var canvas = new Canvas
                        {
                            Width = tile.Image.Width / tile.Scale,
                            Height = tile.Image.Height / tile.Scale,
                            Background = new ImageBrush(tile.Image)
                        };
                   _canvas.AddChild(canvas, 0, 0);
               }));
            }
            finally
            {
                // Set even when loading throws, so the waiting thread doesn't block and the
                // pending count still drops.
                var @lock = arguments[1] as AutoResetEvent;
                if (@lock != null)
                    @lock.Set();
            }
        }

        public void ChangePageView(int pageNum, int topOffset, int leftOffset, Size fittableSize, double scale, int pageScaledWidth, int pageScaledHeight, bool needDelete)
        {
            _pageNumber = pageNum;
            _rScale = scale;

            _pageScaledWidth = pageScaledWidth;
            _pageScaledHeight = pageScaledHeight;
            // From scale 1 up, the tile is requested at page size and scale 1: scale 2 with a
            // scaled width of 1632 becomes 816 at scale 1, so zooming in never asks for a sharper
            // tile.
            if (_rScale >= 1)
            {
                _pageScaledWidth = (int)(_pageScaledWidth / _rScale);
                _pageScaledHeight = (int)(_pageScaledHeight / _rScale);
                _rScale = 1;
            }
        }

        public void Clear() { }

        /// <summary>
        /// Because heights above scale 1 are normalized, zooming from 2 to 3 doesn't redraw: 2112
        /// and 3168 both become 1056.
        /// </summary>
        private bool CheckNeedDisplay(Tile tile)
        {
            return _fixedPage.IsVisible 
                && (tile == null || !(tile.Height == _pageScaledHeight));
        }
    }
}
