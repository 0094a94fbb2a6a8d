/*
 * Exposes the author and the date of creation, both as strings.
 */
namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Adapters
{
    public interface IObjectCardDataContext
    {
        string CreatedAuthor { get; }

        string CreatedDate { get; }
    }
}
