// Stand-in for FastReport.Report and FastReport.Utils.FRWriter (FastReport.dll): a report, its
// template (kept as loaded), prepared pages and the links to the preview and designer showing it.
// The report engine is not here: Prepare makes no pages; it ends the build (FinishReport).
using System;
using System.Collections.Generic;
using System.IO;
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

        private byte[] _template = new byte[0];

        /// <summary>Reads the report's template (.frx).</summary>
        public void Load(Stream stream)
        {
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                _template = memoryStream.ToArray();
            }
        }

        /// <summary>Builds the report from its template; here no pages are made. True when built.</summary>
        public bool Prepare()
        {
            PreparedPages = new PreparedPages();
            FinishReport?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>Shows the prepared pages in the preview the report is linked to.</summary>
        public void ShowPrepared()
        {
        }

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
