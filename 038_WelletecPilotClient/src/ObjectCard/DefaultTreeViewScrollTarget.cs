/*
 * Meets ITreeViewScrollTarget with a no-op: requests to select and scroll are ignored.
 */
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.Client.ObjectCard
{
    internal class DefaultTreeViewScrollTarget : ITreeViewScrollTarget
    {
        public void SelectAndScrollToNode(INodeViewModel node, bool setFocus) { }
    }
}
