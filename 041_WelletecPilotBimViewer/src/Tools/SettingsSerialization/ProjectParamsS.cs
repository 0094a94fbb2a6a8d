/*
 * Holds the per-project viewer state that is stored and restored: the camera, expanded tree nodes,
 * unloaded model parts and two view toggles.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimViewer.Tools.SettingsSerialization
{
    [Serializable]
    public class ProjectParamsS
    {
        /// <summary>
        /// This is one shared instance, so changing its fields changes the default for every user
        /// of it.
        /// </summary>
        public static readonly CameraPosition DefaultCameraPosition = new CameraPosition { X = 5000, Y = 5000, Z = 2000, EyeX = -0.68f, EyeY = -0.68f, EyeZ = -0.27f, Angle = 0.78f };
        public CameraPosition CameraPosition { get; set; }
        public List<Node> ExpandedNodes { get; set; }
        public List<Guid> UnloadedModelPartIds { get; set; }
        /// <summary>
        /// Nullable, so a stored false can be told apart from no stored value.
        /// </summary>
        public bool? RealViewIsUsePhotoFieldOfViewToggleEnabled { get; set; }
        public bool? RealViewIsObjectsOnSceneVisibilityToggleEnabled { get; set; }
    }
}
