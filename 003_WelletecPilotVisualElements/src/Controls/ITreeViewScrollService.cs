/*
 * The scroll service is itself a scroll target and also carries a settable, readable Target of the
 * same target interface.
 */
namespace Welletec.Pilot.VisualElements.Controls
{
    public interface ITreeViewScrollService : ITreeViewScrollTarget
    {
        ITreeViewScrollTarget Target { set; get; }
    }

    public interface ITreeViewScrollTarget
    {
        void SelectAndScrollToNode(INodeViewModel node, bool setFocus);
    }
}
