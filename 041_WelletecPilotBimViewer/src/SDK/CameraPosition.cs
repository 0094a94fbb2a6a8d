using Welletec.Pilot.Bim.SDK;

namespace Welletec.Pilot.BimViewer.SDK
{
    /// <summary>
    /// Standard camera position
    /// </summary>
    [System.Obsolete("For better precision should use CameraPosition2")]
    public class CameraPosition : ICameraPosition
    {
        /// <summary>
        /// Pivot point X
        /// </summary>
        public float X { get; }
        /// <summary>
        /// Pivot point Y
        /// </summary>
        public float Y { get; }
        /// <summary>
        /// Pivot point Z
        /// </summary>
        public float Z { get; }
        /// <summary>
        /// Eye coordinates X
        /// </summary>
        public float EyeX { get; }
        /// <summary>
        /// Eye coordinates Y
        /// </summary>
        public float EyeY { get; }
        /// <summary>
        /// Eye coordinates Z
        /// </summary>
        public float EyeZ { get; }
        /// <summary>
        /// Pivot point View X
        /// </summary>
        public float PivotX { get; }
        /// <summary>
        /// Pivot point View Y
        /// </summary>
        public float PivotY { get; }
        /// <summary>
        /// Pivot point View Z
        /// </summary>
        public float PivotZ { get; }
        /// <summary>
        /// Field of view
        /// </summary>
        public float Angle { get; }

        /// <summary>
        /// Constructor of <see cref="CameraPosition"/>
        /// </summary>
        /// <param name="cameraPosition">Standard camera position</param>
        public CameraPosition(Welletec.Pilot.BimUtils.CameraPosition cameraPosition)
        {
            // The source pivot is narrowed to float, so coordinates far from the origin lose
            // precision; a value near 1,000,000 is held only to a step of 0.0625.
            X = (float)cameraPosition.X;
            Y = (float)cameraPosition.Y;
            Z = (float)cameraPosition.Z;
            // Eye and angle are assigned without a cast, so the source already supplies them in a
            // form that converts to float implicitly.
            EyeX = cameraPosition.EyeX;
            EyeY = cameraPosition.EyeY;
            EyeZ = cameraPosition.EyeZ;
            // The source view components land in the Pivot properties, so PivotX to PivotZ hold
            // ViewX to ViewZ.
            PivotX = (float)cameraPosition.ViewX;
            PivotY = (float)cameraPosition.ViewY;
            PivotZ = (float)cameraPosition.ViewZ;
            Angle = cameraPosition.Angle;
        }
    }
}
