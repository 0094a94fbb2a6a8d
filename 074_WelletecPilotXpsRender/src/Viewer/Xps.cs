/*
 * Holds a whole XPS document in memory and splits it on a background task into text, geometry and
 * image streams. Text is extracted first and also reports whether images exist. Without images
 * Geometry points at Full; with images, geometry and image are extracted in parallel from separate
 * copies. When the work ends, DivideCompleted is raised on the shared dispatcher whether or not
 * the split succeeded.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.Annotations;
using JetBrains.Annotations;
using System.Windows.Threading;
using DispatcherHolder = Welletec.Pilot.XpsRender.Tools.DispatcherHolder;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public class Xps : IXps
    {
        public bool HasImages { get; private set; }

        /// <summary>
        /// True only after a divide finishes without an exception.
        /// </summary>
        public bool IsDevided { get; private set; }

        [CanBeNull]
        public MemoryStream Text { get; private set; }

        [CanBeNull]
        public MemoryStream Geometry { get; private set; }

        [CanBeNull]
        public MemoryStream Image { get; private set; }

        [NotNull]
        public MemoryStream Full { get; private set; }

        public event EventHandler DivideCompleted;

        public Xps([NotNull] MemoryStream copy)
        {
            // The given stream itself is stored, not copied.
            Full = copy;
            IsDevided = false;
        }

        public void DivideProcess()
        {
            if (IsDevided)
                throw new Exception("IsDevider NOW!");

            var divTask = new Task(() =>
            {
                var hasImages = false;
                // GetText reads a temporary copy, which is disposed afterwards, and sets hasImages
                // through ref.
                using (var textStream = Tools.IoUtils.CreateMemoryStream(Full))
                {
                    Text = Tools.XpsGraphicsRemover.GetText(textStream, ref hasImages);
                }

                HasImages = hasImages;
                if (!HasImages)
                {
                    // Without images, Geometry and Full are the same stream instance and Image is
                    // not set.
                    Geometry = Full;
                    return;
                }

                // Each parallel task gets its own copy, so the two readers never share one stream
                // or its position.
                var geomCopy = new MemoryStream();
                Tools.IoUtils.CopyStream(Full, geomCopy);
                
                var imgCopy = new MemoryStream();
                Tools.IoUtils.CopyStream(Full, imgCopy);

                var geomTask = Task.Factory.StartNew(() =>
                {
                    Geometry = Tools.XpsGraphicsRemover.GetGeometry(geomCopy);
                    geomCopy.Dispose();
                });


                var imageTask = Task.Factory.StartNew(() =>
                {
                    Image = Tools.XpsGraphicsRemover.GetImage(imgCopy);
                    imgCopy.Dispose();
                });

                // If either extraction throws, WaitAll rethrows and divTask faults.
                Task.WaitAll(imageTask, geomTask);
                
            });

            divTask.ContinueWith((p) =>
            {
                // Reading Exception observes a fault; a faulted divide stays undivided and may be retried.
                IsDevided = p.Exception == null;
                DivideComplete();
            });

            divTask.Start();
        }

        private void DivideComplete()
        {
            // Invoke blocks the continuation thread until the handlers have run on the dispatcher
            // thread.
            DispatcherHolder.Dispatcher.Invoke(() =>
            {
                var handler = DivideCompleted;
                if (handler != null) handler(this, EventArgs.Empty);
            },DispatcherPriority.Normal);
        }

        public void DisposeWithoutImage()
        {
            // Image is left open. When Geometry is Full, the same MemoryStream is closed twice,
            // which has no further effect.
            if (Text != null)
                Text.Close();
            if (Geometry != null)
                Geometry.Close();
            if (Full != null)
                Full.Close();
        }
    }
}
