/*
 * Holds one history entry for a remark: a node state and an optional revision time, both freely
 * settable.
 */
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.ViewModel;
using System;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Items
{
    public sealed class RemarkHistoryItem : PropertyChangedBase
    {
        public IfcNodeState State { get; set; }
        public DateTime? Revision { get; set; }
    }
}
