/*
 * Tree node for check results that adds only a display Name to ITreeNode.
 */
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker.BimModelCheckerJournalDetails
{
    public interface IBimModelCheckerResultItem : ITreeNode
    {
        string Name { get; }
    }
}
