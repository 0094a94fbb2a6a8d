namespace Welletec.Pilot.XpsRender.Merger
{
    /// <summary>
    /// A page copied into the merged document: the part name its PageContent entry in the fixed
    /// document points at (Source) and its page number in the merged document.
    /// </summary>
    public class PageContent
    {
        public PageContent(string pageContentSource, int pageNumber)
        {
            PageContentSource = pageContentSource;
            PageNumber = pageNumber;
        }

        public string PageContentSource { get; }

        public int PageNumber { get; }
    }
}
