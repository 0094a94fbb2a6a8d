using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using log4net;

namespace Welletec.Pilot.XpsRender.TileRender
{
    /// <summary>
    /// Splits the scaled page into 300 by 300 tiles, renders the visible ones through the tiles
    /// manager off the UI thread and removes tiles that have moved far out of view (the rules of
    /// OldCanvasTileMaker, over ITilesManager's cancellable calls). Stop cancels the tiles being
    /// rendered and ignores updates until Start.
    /// </summary>
    internal class CanvasTileMaker : ICanvasMaker
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(CanvasTileMaker));

        private const int TILE_DIMENSION = 300;
        private readonly ITilesManager _tilesManager;
        private readonly FixedPage _fixedPage;
        private readonly ICanvas _canvas;
        private CancellationTokenSource _cancellation = new CancellationTokenSource();
        private int _pageNumber;
        private int _topOffset;
        private int _leftOffset;
        private Size _fittableSize;
        private double _rScale;
        private Canvas[,] _tiles;
        private int _tilesColumnCount;
        private int _tilesRowCount;

        public CanvasTileMaker(ITilesManager tilesManager, FixedPage fixedPage, ICanvas canvas)
        {
            _tilesManager = tilesManager;
            _fixedPage = fixedPage;
            _canvas = canvas;
        }

        public void Start()
        {
            if (_cancellation.IsCancellationRequested)
                _cancellation = new CancellationTokenSource();
        }

        public void Stop()
        {
            _cancellation.Cancel();
        }

        public async Task UpdateCanvasAsync(int pageNum, int topOffset, int leftOffset, Size fittableSize, double scale,
            int pageScaledWidth, int pageScaledHeight, bool needDelete)
        {
            // The extra row and column cover the partial tile at the edge.
            _tilesRowCount = pageScaledHeight / TILE_DIMENSION + 1;
            _tilesColumnCount = pageScaledWidth / TILE_DIMENSION + 1;
            _pageNumber = pageNum;
            _topOffset = topOffset;
            _leftOffset = leftOffset;
            _fittableSize = fittableSize;
            _rScale = scale;

            var token = _cancellation.Token;
            if (_tilesManager == null || token.IsCancellationRequested)
                return;

            try
            {
                await _tilesManager.LoadPage(_pageNumber, token);
                var childrenToRemove = new List<UIElement>();
                // A new grid size, or a zoom that drops the old tiles, starts a new tile array;
                // the old children stay until the new tiles cover them.
                if (needDelete || _tiles == null || _tiles.Length != _tilesColumnCount * _tilesRowCount)
                {
                    _tiles = new Canvas[_tilesColumnCount, _tilesRowCount];
                    childrenToRemove = _canvas.GetChilds().OfType<UIElement>().ToList();
                }
                else
                {
                    childrenToRemove.AddRange(TakeFarTiles());
                }

                var loads = GetVisibleTiles().Select(tile => LoadTileAsync(tile, token)).ToList();
                await Task.WhenAll(loads);

                foreach (var child in childrenToRemove)
                {
                    _canvas.GetChilds().Remove(child);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Tiles beyond one tile past the bottom and right edges of the view, or two tiles before
        /// its top and left edges, are taken out of the array to be removed.
        /// </summary>
        private IEnumerable<UIElement> TakeFarTiles()
        {
            var far = new List<UIElement>();
            for (var i = 0; i < _tilesColumnCount; i++)
            {
                for (var j = 0; j < _tilesRowCount; j++)
                {
                    var tile = _tiles[i, j];
                    if (tile == null)
                        continue;
                    var topTile = j * TILE_DIMENSION;
                    var leftTile = i * TILE_DIMENSION;
                    if (topTile > _topOffset + _fittableSize.Height + TILE_DIMENSION ||
                        topTile < _topOffset - TILE_DIMENSION * 2 ||
                        leftTile > _leftOffset + _fittableSize.Width + TILE_DIMENSION ||
                        leftTile < _leftOffset - TILE_DIMENSION * 2)
                    {
                        far.Add(tile);
                        _tiles[i, j] = null;
                    }
                }
            }
            return far;
        }

        private List<Tile> GetVisibleTiles()
        {
            var tiles = new List<Tile>();
            var bottomTile = Math.Min(_tilesRowCount, (_topOffset + (int)_fittableSize.Height) / TILE_DIMENSION + 1);
            var rightTile = Math.Min(_tilesColumnCount, (_leftOffset + (int)_fittableSize.Width) / TILE_DIMENSION + 1);

            for (var j = Math.Max(0, _topOffset / TILE_DIMENSION); j < bottomTile; j++)
            {
                for (var i = Math.Max(0, _leftOffset / TILE_DIMENSION); i < rightTile; i++)
                {
                    if (_tiles[i, j] == null)
                    {
                        // One unit wider and taller than the grid step, so neighbouring tiles
                        // overlap by one unit and leave no seam.
                        tiles.Add(new Tile { PageNum = _pageNumber, Height = 1 + TILE_DIMENSION, Width = 1 + TILE_DIMENSION, Left = i * TILE_DIMENSION, Top = j * TILE_DIMENSION, Scale = _rScale });
                    }
                }
            }
            return tiles;
        }

        private async Task LoadTileAsync(Tile tile, CancellationToken token)
        {
            var row = tile.Top / TILE_DIMENSION;
            var col = tile.Left / TILE_DIMENSION;
            if (!CheckNeedDisplay(tile, row, col))
                return;

            tile.Image = await Task.Run(() => _tilesManager.GetTile(tile, token), token);
            if (tile.Image == null)
                return;

            await _canvas.GetDispatcher().InvokeAsync(() =>
            {
                // The view may have scrolled or zoomed while the tile was rendered.
                if (token.IsCancellationRequested || !CheckNeedDisplay(tile, row, col))
                    return;
                // The bitmap is divided by the render scale to get its size in page units.
                var child = new Canvas
                {
                    Width = tile.Image.Width / tile.Scale,
                    Height = tile.Image.Height / tile.Scale,
                    Background = new ImageBrush(tile.Image)
                };
                _tiles[col, row] = child;
                _canvas.AddChild(child, tile.Left / tile.Scale, tile.Top / tile.Scale);
            });
        }

        /// <summary>
        /// False for a tile already filled, out of the view or the array, or rendered at a scale
        /// more than 0.01 away from the current one.
        /// </summary>
        private bool CheckNeedDisplay(Tile tile, int row, int col)
        {
            if (col >= _tiles.GetLength(0) || row >= _tiles.GetLength(1))
                return false;
            return _fixedPage.IsVisible &&
                   _tiles[col, row] == null &&
                   !(tile.Top > _topOffset + _fittableSize.Height) &&
                   !(tile.Left > _leftOffset + _fittableSize.Width) &&
                   tile.Top + tile.Height >= _topOffset &&
                   tile.Left + tile.Width >= _leftOffset &&
                   !(Math.Abs(tile.Scale - _rScale) > 0.01);
        }
    }
}
