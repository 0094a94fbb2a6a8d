/*
 * Shows one bitmap as the background of a child canvas placed at the origin of an ICanvas, then
 * removes the children that were on the canvas before. UpdateCanvas queues LoadTile on the thread
 * pool and starts a background thread. That thread waits for the event LoadTile signals, then
 * schedules the removal of the old children on the canvas dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Welletec.Pilot.XpsRender.TileRender
{
    internal class CanvasLoodsmanPgsPageMaker : ICanvasMaker
    {
        private readonly BitmapSource _image;
        private readonly ICanvas _canvas;

        /// <summary>
        /// Set to true only after the tile has been added, on the dispatcher thread; from then on
        /// UpdateCanvas returns at once.
        /// </summary>
        private bool _rendered;

        public CanvasLoodsmanPgsPageMaker(BitmapSource image, ICanvas canvas)
        {
            _image = image;
            _canvas = canvas;
            _rendered = false;
        }

        public void UpdateCanvas()
        {
            if (_rendered) return;

            // The snapshot is taken before the tile is queued, so the later removal deletes only
            // the old children and keeps the tile that LoadTile adds.
            List<UIElement> childrenToRemove = _canvas.GetChilds().Cast<object>().Select(child => child as UIElement).ToList();
            // LoadTile receives this event together with the image and signals it in its finally
            // block.
            var locks = new WaitHandle[] { new AutoResetEvent(false) };
            ThreadPool.QueueUserWorkItem(LoadTile, new object[] { _image, locks[0] });
            new Thread(() =>
            {
                WaitHandle.WaitAll(locks);
                // SystemIdle priority delays the removal until the dispatcher has no pending work,
                // so the old children stay visible until after the new tile has been added.
                _canvas.GetDispatcher().BeginInvoke(DispatcherPriority.SystemIdle, new Action(() =>
                {
                    foreach (var child in childrenToRemove)
                    {
                        _canvas.GetChilds().Remove(child);
                    }
                    childrenToRemove.Clear();
                }));
            }) { IsBackground = true, Name = GetType().Name }.Start();
        }

        private void LoadTile(object address)
        {
            var data = address as object[];
            if (data == null)
                return;
            try
            {

                var image = data[0] as BitmapSource;

                // Invoke blocks the pool thread until the tile is built on the canvas's UI thread,
                // which must own the new Canvas and ImageBrush.
                _canvas.GetDispatcher().Invoke(DispatcherPriority.Send, new Action(() =>
                {

                    var canvasTile = new Canvas
                    {
                        Width = image.Width,
                        Height = image.Height,
                        Background = new ImageBrush(image)
                    };
                    _canvas.AddChild(canvasTile, 0, 0);
                    _rendered = true;

                }));
            }
            finally
            {
                // Signalled in finally so the waiting thread still goes on to remove the old
                // children if building the tile throws.
                if (data[1] is AutoResetEvent)
                {
                    ((AutoResetEvent)data[1]).Set();
                }
            }
        }

        public void ChangePageView(int pageNum, int topOffset, int leftOffset, System.Windows.Size fittableSize, double scale, int pageScaledWidth, int pageScaledHeight, bool needDelete)
        {
        }

        public void Clear()
        {
        }
    }
}
