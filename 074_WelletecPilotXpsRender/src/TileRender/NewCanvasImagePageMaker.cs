/*
 * Shows a page as one bitmap on a canvas and replaces what the canvas held before. UpdateCanvas
 * snapshots the current children and has a pool thread add the new image through the canvas
 * dispatcher. A background thread waits for that add before queuing removal of the old children,
 * so the new content appears before the old goes. Once _rendered is set, later calls return at
 * once.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Welletec.Pilot.XpsRender.TileRender
{
    internal class NewCanvasImagePageMaker : ICanvasMaker
    {
        private readonly BitmapSource _image;
        private readonly ICanvas _canvas;
        private bool _rendered;

        public NewCanvasImagePageMaker(BitmapSource image, ICanvas canvas)
        {
            _image = image;
            _canvas = canvas;
            _rendered = false;
        }

        public void UpdateCanvas()
        {
            if (_rendered)
            {
                return;
            }
            // The snapshot is taken before the add, so only older children are removed and the new
            // one stays.
            var childrenToRemove = _canvas.GetChilds().Cast<object>().Select(child => child as UIElement).ToList();
            var locks = new WaitHandle[] { new AutoResetEvent(false) };
            ThreadPool.QueueUserWorkItem(LoadTile, new object[] { _image, locks[0] });
            // Waiting runs on its own background thread so UpdateCanvas returns immediately;
            // removal is posted at SystemIdle, the lowest dispatcher priority.
            var thread = new Thread(() =>
            {
                WaitHandle.WaitAll(locks);
                _canvas.GetDispatcher().BeginInvoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new System.Action(() =>
                {
                    foreach (UIElement uiElement in childrenToRemove)
                    {
                        _canvas.GetChilds().Remove(uiElement);
                    }
                    childrenToRemove.Clear();
                }));
            })
            {
                IsBackground = true,
                Name = GetType().Name
            };
            thread.Start();
        }

        private void LoadTile(object address)
        {
            var arr = address as object[];
            if (arr == null)
            {
                return;
            }
            try
            {
                var image = arr[0] as BitmapSource;
                // Invoke at Send priority blocks this pool thread until the child is added, so the
                // event below is set only afterwards.
                _canvas.GetDispatcher().Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Action(() =>
                {
                    var canv = new System.Windows.Controls.Canvas {
                        Width = image.Width,
                        Height = image.Height,
                        Background = new ImageBrush(image)
                    };
                    _canvas.AddChild(canv, 0, 0);
                    _rendered = true;
                }));
            }
            finally
            {
                // Set in finally so the waiting thread is released even when building the canvas
                // throws.
                if (arr[1] is AutoResetEvent)
                {
                    ((AutoResetEvent)arr[1]).Set();
                }
            }
        }

        /// <summary>
        /// Nothing to do: the bitmap sits once at 0,0 and view changes are ignored.
        /// </summary>
        public void ChangePageView(int pageNum, int topOffset, int leftOffset, Size fittableSize, double scale, int pageScaledWidth, int pageScaledHeight, bool needDelete)
        {
        }
    }
}
