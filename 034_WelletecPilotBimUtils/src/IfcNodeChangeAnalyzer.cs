/*
 * Compares two revisions of an element and reports the kinds of change as IfcNodeState flags.
 * Compare(IfcNode, ...) checks name, type, parent and property sets through AreAttributesEqual,
 * and checks mesh instances through CompareMeshProperties. CompareMeshProperties falls back to
 * IsSameMesh to pair meshes whose ids differ. Every list and array comparison here depends on
 * order, and a null collection counts as empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// Tells how an element changed between two revisions: its attributes (name, type, property
    /// sets) and its placement (the mesh instances with their placements and colors).
    /// </summary>
    public static class IfcNodeChangeAnalyzer
    {
        public static IfcNodeState Compare(IfcNode newNode, IfcNode oldNode, Dictionary<Guid, Tessellation> contextTessellations)
        {
            // When neither test sets a flag, the method returns Regular instead of Undefined; when
            // both tests fire, the result is AttributesModified | PlacementModified.
            var state = IfcNodeState.Undefined;

            if (newNode.Name != oldNode.Name || newNode.Type != oldNode.Type || newNode.ParentGuid != oldNode.ParentGuid
                || !AreAttributesEqual(newNode.Attributes, oldNode.Attributes))
            {
                state |= IfcNodeState.AttributesModified;
            }

            if (CompareMeshProperties(newNode.MeshesProperties, oldNode.MeshesProperties, contextTessellations))
            {
                state |= IfcNodeState.PlacementModified;
            }

            return state == IfcNodeState.Undefined ? IfcNodeState.Regular : state;
        }

        /// <summary>
        /// True when the mesh instances differ. A mesh stored under another id counts as the same
        /// when the context holds both meshes with equal geometry.
        /// </summary>
        public static bool CompareMeshProperties(Dictionary<Guid, List<MeshProperties>> newMeshProperties,
            Dictionary<Guid, List<MeshProperties>> oldMeshProperties, Dictionary<Guid, Tessellation> contextTessellations)
        {
            var newCount = newMeshProperties?.Count ?? 0;
            var oldCount = oldMeshProperties?.Count ?? 0;
            // A null dictionary counts as empty. A different number of mesh ids counts as a change
            // with no further checks, and two empty sides count as no change.
            if (newCount != oldCount)
                return true;
            if (newCount == 0)
                return false;

            // Old ids missing from the new side are candidates for meshes stored under another id.
            // Each candidate is removed once matched, so two new ids never pair with the same old
            // one. Example: new {A: [p]} and old {B: [p]}, where the context holds A and B with
            // equal color, vertices and indices, pairs A with B and reports no change.
            var unmatchedOld = oldMeshProperties.Keys.Where(k => !newMeshProperties.ContainsKey(k)).ToList();
            foreach (var pair in newMeshProperties)
            {
                if (oldMeshProperties.TryGetValue(pair.Key, out var oldList))
                {
                    if (!AreMeshPropertiesEqual(pair.Value, oldList))
                        return true;
                    continue;
                }

                var sameMesh = unmatchedOld.FirstOrDefault(oldId => IsSameMesh(pair.Key, oldId, contextTessellations)
                                                                    && AreMeshPropertiesEqual(pair.Value, oldMeshProperties[oldId]));
                // FirstOrDefault yields Guid.Empty when no candidate fits, which is reported as a
                // change.
                if (sameMesh == Guid.Empty)
                    return true;
                unmatchedOld.Remove(sameMesh);
            }

            return false;
        }

        private static bool IsSameMesh(Guid newId, Guid oldId, Dictionary<Guid, Tessellation> contextTessellations)
        {
            // Both ids need a tessellation with a non-null ModelMesh in the context; otherwise the
            // meshes count as different.
            if (contextTessellations == null
                || !contextTessellations.TryGetValue(newId, out var newTessellation)
                || !contextTessellations.TryGetValue(oldId, out var oldTessellation))
                return false;

            var a = newTessellation?.ModelMesh;
            var b = oldTessellation?.ModelMesh;
            if (a == null || b == null)
                return false;

            return a.Color == b.Color
                   && SequenceEqual(a.Vertices, b.Vertices)
                   && SequenceEqual(a.Indices, b.Indices);
        }

        private static bool AreMeshPropertiesEqual(List<MeshProperties> a, List<MeshProperties> b)
        {
            // Instances are compared by position, so the same instances in another order count as
            // a change.
            if ((a?.Count ?? 0) != (b?.Count ?? 0))
                return false;
            for (var i = 0; i < (a?.Count ?? 0); i++)
            {
                if (a[i].MeshColor != b[i].MeshColor || !SequenceEqual(a[i].MeshPlacement, b[i].MeshPlacement))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// True when the two revisions' property sets differ; output holds the sets of the new
        /// revision that the old one does not hold unchanged (empty when they are equal).
        /// </summary>
        public static bool Compare(ElementPropertySet[] newSets, ElementPropertySet[] oldSets, out List<ElementPropertySet> output)
        {
            // Each new set pairs with the first equal old set still unpaired, which is then
            // removed. Example: new [P1, P2] and old [P2, P3] put P1 in output, leave P3 unpaired
            // and return true.
            output = new List<ElementPropertySet>();
            var oldList = (oldSets ?? Array.Empty<ElementPropertySet>()).ToList();
            foreach (var set in newSets ?? Array.Empty<ElementPropertySet>())
            {
                var same = oldList.FirstOrDefault(o => AreAttributesEqual(new[] { set }, new[] { o }));
                if (same == null)
                    output.Add(set);
                else
                    oldList.Remove(same);
            }

            return output.Count > 0 || oldList.Count > 0;
        }

        private static bool AreAttributesEqual(ElementPropertySet[] a, ElementPropertySet[] b)
        {
            var first = a ?? Array.Empty<ElementPropertySet>();
            var second = b ?? Array.Empty<ElementPropertySet>();
            if (first.Length != second.Length)
                return false;

            for (var i = 0; i < first.Length; i++)
            {
                var x = first[i];
                var y = second[i];
                // Sets are compared by index on Name and Type, then on each property's Name, Unit
                // and Value. Value goes through object.Equals, so boxed values use their own
                // Equals and two nulls are equal.
                if (x?.Name != y?.Name || x?.Type != y?.Type)
                    return false;
                var xp = x?.Properties ?? Array.Empty<ElementProperty>();
                var yp = y?.Properties ?? Array.Empty<ElementProperty>();
                if (xp.Length != yp.Length)
                    return false;
                for (var j = 0; j < xp.Length; j++)
                {
                    if (xp[j].Name != yp[j].Name || xp[j].Unit != yp[j].Unit || !Equals(xp[j].Value, yp[j].Value))
                        return false;
                }
            }

            return true;
        }

        private static bool SequenceEqual<T>(T[] a, T[] b)
        {
            // Two null arrays are equal, and a null array never equals any array, even an empty
            // one; otherwise elements are compared in order.
            if (a == null || b == null)
                return a == b;
            return a.AsSpan().SequenceEqual(b);
        }
    }
}
