/*
 * Event data carrying one settable node reference, Node.
 */
namespace Welletec.Pilot.Client.Controls
{
    public class NodeDblClickEventArgs
    {
        public NodeViewModel Node { get; set; }
    }
}
