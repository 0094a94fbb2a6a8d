/*
 * Holds the result of comparing two versions of one model part: five node lists split by kind of
 * change, plus the tessellations to remove. The constructor keeps the lists it is given, not
 * copies, and the properties only expose them.
 */
using System.Collections.Generic;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimViewer.Data.BimModelSource
{
    /// <summary>
    /// What changed in a model part between two versions: its nodes by kind of change, and the
    /// tessellations of the removed nodes that the scene drops.
    /// </summary>
    public class BimModelPartVersionsDiffResult
    {
        /// <summary>
        /// One shared instance in which all six lists are empty, so callers can iterate every list
        /// of a no-change result without null checks.
        /// </summary>
        public static readonly BimModelPartVersionsDiffResult Empty = new BimModelPartVersionsDiffResult(
            new List<IfcNode>(), new List<IfcNode>(), new List<IfcNode>(), new List<IfcNode>(), new List<IfcNode>(), new List<Tessellation>());

        public BimModelPartVersionsDiffResult(IReadOnlyList<IfcNode> addedNodes,
            IReadOnlyList<IfcNode> modifiedNodes,
            IReadOnlyList<IfcNode> attributesModifiedNodes,
            IReadOnlyList<IfcNode> deletedNodes,
            IReadOnlyList<IfcNode> unchangedNodes,
            IReadOnlyList<Tessellation> tessellationsToRemove)
        {
            // Arguments are stored without null checks, so a null list stays null in its property.
            AddedNodes = addedNodes;
            ModifiedNodes = modifiedNodes;
            AttributesModifiedNodes = attributesModifiedNodes;
            DeletedNodes = deletedNodes;
            UnchangedNodes = unchangedNodes;
            TessellationsToRemove = tessellationsToRemove;
        }

        public IReadOnlyList<IfcNode> AddedNodes { get; }

        public IReadOnlyList<IfcNode> ModifiedNodes { get; }

        public IReadOnlyList<IfcNode> AttributesModifiedNodes { get; }

        public IReadOnlyList<IfcNode> DeletedNodes { get; }

        public IReadOnlyList<IfcNode> UnchangedNodes { get; }

        public IReadOnlyList<Tessellation> TessellationsToRemove { get; }
    }
}
