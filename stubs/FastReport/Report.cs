// Stand-in for FastReport.Report and FastReport.Utils.FRWriter (FastReport.dll): a report, its
// prepared pages and the links to the preview and designer showing it. The report engine is not here:
// nothing is prepared, so FinishReport is never raised here.
using System;
using System.Collections.Generic;
using FastReport.Design;
using FastReport.Preview;

namespace FastReport
{
    public class Report : IDisposable
    {
        public event EventHandler FinishReport;

        public WpfPreviewControl WpfPreview { get; set; }

        public PreviewControl Preview { get; set; }

        public Designer Designer { get; set; }

        public PreparedPages PreparedPages { get; private set; } = new PreparedPages();

        /// <summary>Drops the report's contents and prepared pages.</summary>
        public virtual void Clear()
        {
            PreparedPages = new PreparedPages();
        }

        public virtual void Serialize(Utils.FRWriter writer)
        {
            writer.ItemName = GetType().Name;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

namespace FastReport.Preview
{
    public class PreparedPages
    {
        private readonly List<object> _pages = new List<object>();

        public int Count => _pages.Count;

        public void Clear() => _pages.Clear();
    }

    public class PreviewControl
    {
    }
}

namespace FastReport.Utils
{
    public class FRWriter
    {
        public string ItemName { get; set; }
    }
}
