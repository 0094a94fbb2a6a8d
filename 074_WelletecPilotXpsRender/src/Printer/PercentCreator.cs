/*
 * Computes the overall progress percent for printing several documents, each getting an equal
 * share split per page; call SetDocumentCount first and NextDocument after each document.
 */
namespace Welletec.Pilot.XpsRender.Printer
{
    /// <summary>
    /// 0    1/4   1/2   3/4  1
    /// |  p1 |  p1 |  p2 | p2 |
    /// |----i-0-|-i-1-|-i-2-|-i-3-|
    /// </summary>
    public class PercentCreator
    {
        public int MSelectedDocumentCount;
        public int MIndexCurrentDocument;

        public void SetDocumentCount(int documentCount)
        {
            MIndexCurrentDocument = 0;
            MSelectedDocumentCount = documentCount;
        }
        public void NextDocument()
        {
            MIndexCurrentDocument++;
        }

        public int GetPersentOpen(int index, int pageCount)
        {
            // Open marks the middle of a page's slice: with 2 documents, on the first one, page 0
            // of 2 gives 100*(0+1/4)/2 = 12.5, truncated to 12.
            return (int)((100.0 * (MIndexCurrentDocument + (2.0 * index + 1) / (2 * pageCount))) / MSelectedDocumentCount);
        }
        public int GetPersentRender(int index, int pageCount)
        {
            // Render marks the end of the page's slice: the same case gives 25.
            return (int)((100.0 * (MIndexCurrentDocument + (2.0 * index + 2) / (2 * pageCount))) / MSelectedDocumentCount);
        }
    }
}
