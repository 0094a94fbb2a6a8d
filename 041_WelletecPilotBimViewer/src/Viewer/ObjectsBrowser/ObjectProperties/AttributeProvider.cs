/*
 * Bundles four delegates, set once by the constructor and exposed unchanged: read an IFC node's
 * property sets, read them for a compared version, ask whether compare mode is on, and write
 * edited properties back for a node.
 */
using System;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectProperties
{
    public class AttributeProvider
    {
        /// <summary>
        /// No delegate is checked for null here; a null one fails only when a caller invokes it.
        /// </summary>
        public AttributeProvider(Func<IfcNodeId, ElementPropertySet[]> getNodeAttributes,
            Func<IfcNodeId, ElementPropertySet[]> getNodeAttributesForComparedVersion,
            Func<bool> inCompareMode,
            Action<IfcNodeId, EditableElementProperty[]> applyAttributesChanges)
        {
            GetNodeAttributes = getNodeAttributes;
            GetNodeAttributesForComparedVersion = getNodeAttributesForComparedVersion;
            InCompareMode = inCompareMode;
            ApplyAttributesChanges = applyAttributesChanges;
        }

        public Func<IfcNodeId, ElementPropertySet[]> GetNodeAttributes { get; }
        public Func<IfcNodeId, ElementPropertySet[]> GetNodeAttributesForComparedVersion { get; }
        public Func<bool> InCompareMode { get; }
        public Action<IfcNodeId, EditableElementProperty[]> ApplyAttributesChanges { get; }
    }
}
