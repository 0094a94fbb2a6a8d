namespace Welletec.Pilot.DocumentComparer
{
    /// <summary>
    /// Order of ComparedDocs.DocPoints: every difference of the first document, then of the
    /// second; or page by page, the first document's before the second's on each page.
    /// </summary>
    public enum DocPointsSortMode
    {
        SortByDocument,
        InterleavedByPage
    }
}
