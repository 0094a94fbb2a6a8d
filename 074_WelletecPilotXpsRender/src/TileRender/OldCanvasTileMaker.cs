/*
 * Renders a page as a grid of 300-pixel tiles on a canvas, loading only the tiles near the visible
 * region. ChangePageView records the page number, scroll offsets, viewport size and scale, and
 * derives the grid dimensions. UpdateCanvas then requests the page, picks tiles that have moved
 * far from the view, and loads missing visible tiles on thread-pool threads. Each tile's canvas is
 * created and placed on the dispatcher. A batch counter guarded by a lock keeps the tiles
 * manager's CanDispose false while any batch is pending. Tiles picked for removal leave the canvas
 * only after their batch's loads finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using log4net;

namespace Welletec.Pilot.XpsRender.TileRender
{
    internal class OldCanvasTileMaker : ICanvasMaker
    {
        private const int TILE_DIMENSION = 300;
        private readonly TilesManager _tilesManager;
        private readonly FixedPage _fixedPage;
        private readonly ICanvas _canvas;
        private int _pageNumber;
        private int _topOffset;
        private int _leftOffset;
        private Size _fittableSize;
        private double _rScale;
        private Canvas[,] _tiles;
        private int _tilesColumnCount;
        private int _tilesRowCount;
        private readonly object _batchLock = new object();
        private int _pendingBatches;

        internal OldCanvasTileMaker(TilesManager tilesManager, FixedPage fixedPage, ICanvas canvas)
        {
            _tilesManager = tilesManager;
            _fixedPage = fixedPage;
            _canvas = canvas;
        }

        public void ChangePageView(int pageNum, int topOffset, int leftOffset, Size fittableSize, double scale, int pageScaledWidth, int pageScaledHeight, bool needDelete)
        {
            // Integer division plus one covers a partial last tile: 700 pixels gives 700 / 300 + 1
            // = 3 rows, and an exact 600 also gives 3.
            _tilesRowCount = pageScaledHeight / TILE_DIMENSION + 1;
            _tilesColumnCount = pageScaledWidth / TILE_DIMENSION + 1;
            _pageNumber = pageNum;
            _topOffset = topOffset;
            _leftOffset = leftOffset;
            _fittableSize = fittableSize;
            _rScale = scale;
        }

        public void UpdateCanvas()
        {
            if (_tilesManager == null)
                return;

            var childrenToRemove = new List<UIElement>();
            _tilesManager.LoadPage(_pageNumber, true);

            // When the tile count changes, a new empty grid is made and every current canvas child
            // is marked for removal, so the pruning loop below is skipped for this call.
            if (_tiles == null || _tiles.Length != _tilesColumnCount * _tilesRowCount)
            {
                _tiles = new Canvas[_tilesColumnCount, _tilesRowCount];
                childrenToRemove = _canvas.GetChilds().Cast<object>().Select(child => child as UIElement).ToList();
            }

            var visibleTiles = GetVisibleTiles();
            // With no missing tile, this returns before touching the batch counter or removing
            // anything.
            if (visibleTiles == null)
                return;

            // Stays false until every queued tile has loaded, and is set back to true by the
            // last waiting work item.
            lock (_batchLock)
            {
                _pendingBatches++;
                _tilesManager.CanDispose = false;
            }

            // Pruning keeps tiles up to one tile past the viewport's bottom and right and up to
            // two tiles before its top and left; with _topOffset 900, a tile at top 0 is dropped
            // because 0 < 900 - 600.
            if (childrenToRemove.Count == 0)
            {
                for (int i = 0; i < _tilesColumnCount; i++)
                {
                    for (int j = 0; j < _tilesRowCount; j++)
                    {
                        var tile = _tiles[i, j];
                        int topTile = j * TILE_DIMENSION;
                        int leftTile = i * TILE_DIMENSION;
                        const int tileAdd = TILE_DIMENSION;

                        if (tile != null)
                        {
                            if (topTile > (_topOffset + _fittableSize.Height + tileAdd) ||
                                topTile < (_topOffset - (tileAdd * 2)) ||
                                leftTile > (_leftOffset + _fittableSize.Width + tileAdd) ||
                                leftTile < (_leftOffset - (tileAdd * 2)))
                            {
                                childrenToRemove.Add(tile);
                                _tiles[i, j] = null;
                            }
                        }
                    }
                }
            }

            // The countdown starts at the number of tiles, and each work item signals once after
            // LoadTile returns, even when LoadTile skips its tile.
            var resetEvent = new CountdownEvent(visibleTiles.Count);
            foreach (var tile in visibleTiles)
            {
                var copy = tile;
                ThreadPool.QueueUserWorkItem(
                    state =>
                        {
                            LoadTile(copy);
                            resetEvent.Signal();
                        },
                    null);
            }
            // A separate work item waits on the countdown so the caller never blocks. After all
            // loads it lowers the batch counter and removes the marked tiles on the dispatcher, so
            // old tiles stay visible until new ones are placed.
            ThreadPool.QueueUserWorkItem(
                delegate
                    {
                        resetEvent.Wait();
                        lock (_batchLock)
                        {
                            if (--_pendingBatches == 0)
                                _tilesManager.CanDispose = true;
                        }

                        _canvas.GetDispatcher().BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                 new Action(() =>
                            {
                                foreach (var canvas in childrenToRemove)
                                {
                                    _canvas.GetChilds().Remove(canvas);
                                }

                                childrenToRemove.Clear();
                            }));
                    }, null);
        }

        private List<Tile> GetVisibleTiles()
        {
            var tiles = new List<Tile>();
            int topTile = GetNearestPosition(_topOffset);
            int leftTile = GetNearestPosition(_leftOffset);
            // With _topOffset 450 and a 600-pixel viewport, topTile is 300, so (450 + 600 + 450 -
            // 300) / 300 + 1 = 5; rows 1 through 4 are scanned, capped at the row count.
            int bottomTile = Math.Min(_tilesRowCount, ((_topOffset + (int)_fittableSize.Height + _topOffset - topTile) / TILE_DIMENSION) + 1);
            int rightTile = Math.Min(_tilesColumnCount, ((_leftOffset + (int)_fittableSize.Width + _leftOffset - leftTile) / TILE_DIMENSION) + 1);

            for (int j = _topOffset / TILE_DIMENSION; j < bottomTile; j++)
            {
                for (int i = _leftOffset / TILE_DIMENSION; i < rightTile; i++)
                {
                    if (_tiles[i, j] == null)
                    {
                        // Each tile asks for 301x301 pixels on a 300-pixel step, so neighbouring
                        // tiles overlap by one pixel.
                        tiles.Add(new Tile { PageNum = _pageNumber, Height = 1 + TILE_DIMENSION, Width = 1 + TILE_DIMENSION, Left = i * TILE_DIMENSION, Top = j * TILE_DIMENSION, Scale = _rScale });
                    }
                }
            }

            // Null rather than an empty list tells UpdateCanvas that nothing needs loading.
            if (tiles.Count == 0)
                return null;

            return tiles;
        }

        private static int GetNearestPosition(int position)
        {
            // Rounds down to a multiple of the tile size; 650 becomes 600.
            return (position / TILE_DIMENSION) * TILE_DIMENSION;
        }

        private void LoadTile(Tile tile)
        {
            int row = tile.Top / TILE_DIMENSION;
            int col = tile.Left / TILE_DIMENSION;

            // The check runs before the costly GetTile call and again on the dispatcher, because
            // the view may have scrolled, rescaled or filled this slot while the tile was
            // rendering.
            if (!CheckNeedDisplay(tile, row, col))
                return;

            var patch = _tilesManager.GetTile(tile);
            tile.Image = patch;

            // Invoke with Send priority blocks the worker until the canvas is created and placed
            // on the UI thread, which owns the canvas being added to.
            _canvas.GetDispatcher().Invoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() =>
                                 {
                                     // Image size and position are divided by the tile's scale, so
                                     // rendered pixels map back to unscaled page units on the
                                     // canvas.
                                     var child = new Canvas
                                         {
                                             Width = (tile.Image.Width) / tile.Scale,
                                             Height = (tile.Image.Height) / tile.Scale,
                                             Background = new System.Windows.Media.ImageBrush(tile.Image)
                                         };

                                     if (CheckNeedDisplay(tile, row, col))
                                     {
                                         _tiles[tile.Left / TILE_DIMENSION, tile.Top / TILE_DIMENSION] = child;
                                         _canvas.AddChild(child, tile.Left / tile.Scale, tile.Top / tile.Scale);
                                     }
                                 }));
        }

        private bool CheckNeedDisplay(Tile tile, int row, int col)
        {
            try
            {
                // A tile is shown only when the page is visible, its slot is empty, it overlaps
                // the current viewport, and its scale is within 0.01 of the current one.
                return _fixedPage.IsVisible &&
                       _tiles[col, row] == null &&
                       !(tile.Top > (_topOffset + _fittableSize.Height)) &&
                       !(tile.Left > (_leftOffset + _fittableSize.Width)) &&
                       tile.Top + tile.Height >= _topOffset &&
                       tile.Left + tile.Width >= _leftOffset &&
                       !(Math.Abs(tile.Scale - _rScale) > 0.01);
            }
            catch (IndexOutOfRangeException) { return false; }
        }
    }
}
