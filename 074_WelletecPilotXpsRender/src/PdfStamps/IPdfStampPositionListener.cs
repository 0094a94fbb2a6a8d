using Welletec.Pilot.XpsRender.TileRender;

namespace Welletec.Pilot.XpsRender.PdfStamps
{
    /// <summary>
    /// Keeps the view model and the document in step when a stamp is moved or deleted.
    /// </summary>
    public interface IPdfStampPositionListener
    {
        /// <summary>
        /// Information on the change stamp coordinates on page in view model
        /// </summary>
        /// <param name="pageNumber">Document page number on which the stamp moved</param>
        /// <param name="stampId">Stamp Identification</param>
        /// <param name="x">Offset value changes along the x axis(normalized to the value from 0 to 1)</param>
        /// <param name="y">Offset value changes along the y axis(normalized to the value from 0 to 1)</param>
        void OnStampPositionChanged(int pageNumber, string stampId, double x, double y);

        /// <summary>
        /// Event occurs when you delete a stamp from the pdf document
        /// </summary>
        /// <param name="pageNumber">Document page number from which the stamp was deleted</param>
        /// <param name="stampId">Stamp Identification</param>
        void OnStampDeleted(int pageNumber, string stampId);
    }
}
