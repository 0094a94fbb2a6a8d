/*
 * Classifies type names as style or style folder, supplies a default item name, and is initialized
 * asynchronously per coordination model with cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.BimStyles
{
    public interface IBimStylesTypeProvider
    {
        bool IsStyleFolderType(string name);
        bool IsStyleType(string name);
        string GetItemDefaultName();
        Task InitializeAsync(IDataObject coordinationModel, CancellationToken ct);
        void NotifyStylesChanged();
    }
}
