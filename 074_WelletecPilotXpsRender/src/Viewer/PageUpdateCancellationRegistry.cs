using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Documents;

namespace Welletec.Pilot.XpsRender.Viewer
{
    /// <summary>
    /// Cancels the previous tile update of a page when a new one starts, and represents
    /// the controlled update of one page: obtain it from <see cref="BeginUpdate"/> and
    /// dispose it when the update is finished.
    /// </summary>
    internal sealed class PageUpdateCancellationRegistry
    {
        private readonly ConcurrentDictionary<FixedPage, CancellationTokenSource> _sources =
            new ConcurrentDictionary<FixedPage, CancellationTokenSource>();

        /// <summary>
        /// Cancels the previous update of the page and starts a new one.
        /// </summary>
        public PageUpdate BeginUpdate(FixedPage page)
        {
            var cts = new CancellationTokenSource();
            // AddOrUpdate cancels the page's earlier token source before this one replaces it, so
            // at most one update per page stays live.
            _sources.AddOrUpdate(page, cts, (key, previous) => { Cancel(previous); return cts; });
            return new PageUpdate(this, page, cts);
        }

        /// <summary>
        /// Cancels the update of all pages.
        /// </summary>
        public void CancelAll()
        {
            // The values are copied before clearing, so updates that end during the loop do not
            // change the set being cancelled.
            var sources = _sources.Values.ToList();
            _sources.Clear();
            foreach (var cts in sources)
            {
                Cancel(cts);
            }
        }

        private void EndUpdate(FixedPage page, CancellationTokenSource cts)
        {
            ((ICollection<KeyValuePair<FixedPage, CancellationTokenSource>>)_sources)
                .Remove(new KeyValuePair<FixedPage, CancellationTokenSource>(page, cts));
            // After disposal, a late Cancel from the registry throws ObjectDisposedException,
            // which Cancel swallows.
            cts.Dispose();
        }

        private static void Cancel(CancellationTokenSource cts)
        {
            try
            {
                cts.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // The update has already finished with this token source.
            }
        }

        /// <summary>
        /// The controlled update of a page; dispose it when the update is finished.
        /// </summary>
        internal sealed class PageUpdate : IDisposable
        {
            private readonly PageUpdateCancellationRegistry _registry;
            private readonly FixedPage _page;
            private readonly CancellationTokenSource _cts;

            internal PageUpdate(PageUpdateCancellationRegistry registry, FixedPage page, CancellationTokenSource cts)
            {
                _registry = registry;
                _page = page;
                _cts = cts;
            }

            public CancellationToken Token => _cts.Token;

            public void Dispose()
            {
                _registry.EndUpdate(_page, _cts);
            }
        }
    }
}
