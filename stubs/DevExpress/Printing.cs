// Stand-in for DevExpress.XtraPrinting (XtraPrinting.v*.dll): the printing system a report builds its
// document in, its events and the preview texts' localizer. No document is rendered or printed here.
using System;
using System.Collections.ObjectModel;

namespace DevExpress.XtraPrinting
{
    public class ExceptionEventArgs : EventArgs
    {
        public ExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public bool Handled { get; set; }
    }

    public delegate void ExceptionEventHandler(object sender, ExceptionEventArgs args);

    public class Page
    {
    }

    public class PageList : Collection<Page>
    {
    }

    public class Document
    {
        public PageList Pages { get; } = new PageList();
    }

    public class PrintingSystemBase
    {
        public event ExceptionEventHandler CreateDocumentException;

        public event EventHandler EndPrint;

        public Document Document { get; private set; }

        public PageList Pages => Document?.Pages ?? new PageList();

        internal void BeginDocument()
        {
            Document = new Document();
        }
    }
}

namespace DevExpress.XtraPrinting.Localization
{
    public enum PreviewStringId
    {
        None = 0
    }

    public class PreviewLocalizer
    {
        /// <summary>The id's name: the texts of the library are not here.</summary>
        public virtual string GetLocalizedString(PreviewStringId id) => id.ToString();
    }

    public class PreviewResLocalizer : PreviewLocalizer
    {
    }
}
