/*
 * Event data that carries one tree node, set in the constructor and read-only to everyone else.
 */
using Welletec.Pilot.Theme.Controls;
using System;

namespace Welletec.Pilot.VisualElements.Controls
{
    public class NodeEventArgs : EventArgs
    {
        public ITreeNode Node { get; private set; }

        public NodeEventArgs(ITreeNode node)
        {
            Node = node;
        }
    }
}
