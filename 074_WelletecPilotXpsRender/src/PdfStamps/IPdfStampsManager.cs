using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.PdfStamps
{
    /// <summary>
    /// Reads stamps from the file and also hears position changes to write them back.
    /// </summary>
    public interface IPdfStampsManager : IPdfStampPositionListener
    {
        /// <summary>
        /// Loading pdf stamps from file
        /// </summary>
        /// <param name="context">The data transfer object contains the pdf document file image</param>
        void LoadStamps(DocumentContext context);

        /// <summary>
        /// Checks if it is possible to load the stamps and positions from the pdf file
        /// </summary>
        /// <returns>true-It is possible</returns>
        bool CanLoadStamps();
    }
}
