/*
 * Maps BIM diff states to scene colors. Each Color*Mesh helper reads one color from the shared
 * BimDiffColors instance and passes it through Color, which splits it into RGBA bytes for
 * IUpdateScene.ColorMesh; the list helpers apply or remove color node by node.
 */
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.Common;
using System.Collections.Generic;
using System.Windows.Media;

namespace Welletec.Pilot.BimViewer.Viewer.RenderView
{
    public static class UpdateSceneExtensions
    {
        public static void ColorAddedMesh(this IUpdateScene updateScene, IfcNodeId id)
        {
            updateScene.Color(id, BimDiffColors.Instance.AddedColor);
        }

        public static void ColorRemovedMesh(this IUpdateScene updateScene, IfcNodeId id)
        {
            updateScene.Color(id, BimDiffColors.Instance.RemovedColor);
        }

        public static void ColorModifiedMesh(this IUpdateScene updateScene, IfcNodeId id)
        {
            updateScene.Color(id, BimDiffColors.Instance.ModifiedColor);
        }

        public static void ColorUnchangedMesh(this IUpdateScene updateScene, IfcNodeId id)
        {
            updateScene.Color(id, BimDiffColors.Instance.UnchangedColor);
        }

        public static void Color(this IUpdateScene updateScene, IfcNodeId id, ColorS color)
        {
            updateScene.ColorMesh(id, color.R, color.G, color.B, color.A);
        }
        /// <summary>
        /// Takes a WPF Color, and a nonzero alpha overrides its alpha. With color.A 255, alpha 0
        /// gives 255 and alpha 128 gives 128, so a transparent result needs a color whose A is
        /// already 0.
        /// </summary>
        public static void ColorCollisionMesh(this IUpdateScene updateScene, IfcNodeId id, Color color, byte alpha = 0)
        {
            updateScene.ColorMesh(id, color.R, color.G, color.B, alpha == 0 ? color.A : alpha);
        }

        public static void ColorAttributesModifiedMesh(this IUpdateScene updateScene, IfcNodeId id)
        {
            updateScene.Color(id, BimDiffColors.Instance.AttrsModifiedColor);
        }

        /// <summary>
        /// Colors ids in list order, one ColorMesh call each. An empty list changes nothing, and a
        /// duplicate id is colored twice.
        /// </summary>
        public static void ColorNodes(this IUpdateScene updateScene, List<IfcNodeId> ids, ColorS color)
        {
            foreach (var id in ids)
            {
                updateScene.Color(id, color);
            }
        }

        public static void UncolorNodes(this IUpdateScene updateScene, List<IfcNodeId> ids)
        {
            foreach (var id in ids)
            {
                updateScene.UncolorMesh(id);
            }
        }
    }
}
