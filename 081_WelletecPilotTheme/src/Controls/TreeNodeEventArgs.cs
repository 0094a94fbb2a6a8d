/*
 * Event data carrying a single ITreeNode, set by the constructor and read-only to callers.
 */
using System;

namespace Welletec.Pilot.Theme.Controls
{
    public class TreeNodeEventArgs : EventArgs
    {
        public TreeNodeEventArgs(ITreeNode node)
        {
            Node = node;
        }

        public ITreeNode Node { get; private set; }
    }
}
