/*
 * Carries the data of an object click in the render view: the clicked node's id, the mouse button
 * and whether Ctrl was held, all fixed at construction.
 */
using System;
using System.Windows.Input;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimViewer.Viewer.RenderView.Events
{
    public class ObjectClickEventArgs : EventArgs
    {
        public ObjectClickEventArgs(IfcNodeId nodeId, MouseButton button, bool isWithCtrlModifier)
        {
            NodeId = nodeId;
            Button = button;
            IsWithCtrlModifier = isWithCtrlModifier;
        }

        public IfcNodeId NodeId { get; }

        public MouseButton Button { get; }

        public bool IsWithCtrlModifier { get; }
    }
}
