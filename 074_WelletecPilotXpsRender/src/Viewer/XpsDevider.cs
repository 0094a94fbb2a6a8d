/*
 * Splits an XPS package held in a memory stream into text, geometry and image streams on a
 * background task, then raises Completed on the shared dispatcher. XpsGraphicsRemover does the
 * extraction. Text comes first, and geometry and images are extracted in parallel only when text
 * extraction reports images. The properties are written from pool threads, so callers should read
 * them after Completed fires.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public class XpsDevider : IXpsDevider
    {
        public event EventHandler Completed;

        public void Process(MemoryStream fullStream)
        {
            var task = new Task(() =>
                                    {
                                        // Full holds the caller's stream object itself.
                                        Full = fullStream;

                                        var hasImages = false;
                                        // GetText reports through hasImages whether the package
                                        // contains images; the stream passed to it is disposed
                                        // right after.
                                        using(var copy = IoUtils.CreateMemoryStream(fullStream))
                                            Text = XpsGraphicsRemover.GetText(copy, ref hasImages);

                                        HasImages = hasImages;

                                        // Without images, no copies are made and Geometry is set
                                        // to the same stream object as Full.
                                        if (HasImages)
                                        {
                                            // Each parallel extraction gets its own stream so the
                                            // two tasks never share a read position; each task
                                            // disposes its own copy when it finishes.
                                            var copy1 = new MemoryStream();
                                            IoUtils.CopyStream(fullStream, copy1);

                                            var copy2 = new MemoryStream();
                                            IoUtils.CopyStream(fullStream, copy2);

                                            var task1 = Task.Factory.StartNew(() =>
                                                {
                                                    Geometry = XpsGraphicsRemover.GetGeometry(copy1);
                                                    copy1.Dispose();

                                                    });

                                            var task2 = Task.Factory.StartNew(() =>
                                                {
                                                    Image = XpsGraphicsRemover.GetImage(copy2);
                                                    copy2.Dispose();
                                                    });

                                            // If either extraction throws, WaitAll rethrows it as
                                            // an AggregateException and the outer task faults.
                                            Task.WaitAll(task2, task1);
                                        }
                                        else
                                            Geometry = Full;
                                    });

            // The continuation is registered without options, so Complete runs whether the task
            // succeeded or faulted; after a fault, some properties may still be null.
            task.ContinueWith(p =>
                                  {
                                      Complete();
                                  });

            task.Start();
        }

        private void Complete()
        {
            // Invoke is synchronous, so the continuation thread waits until every Completed
            // handler has returned on the dispatcher thread.
            DispatcherHolder.Dispatcher.Invoke(new Action(() =>
            {
                // The local copy makes the null check and the call use the same delegate.
                var handler = Completed;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }), DispatcherPriority.Normal);
        }

        /// <summary>
        /// The setters are private; Process writes these values from background threads.
        /// </summary>
        public bool HasImages { get; private set; }
        public MemoryStream Text { get; private set; }
        public MemoryStream Geometry { get; private set; }
        public MemoryStream Image { get; private set; }
        public MemoryStream Full { get; private set; }
    }
}
