/*
 * Tracks a 3D axis-aligned bounding box by widening its minimum and maximum corners, axis by axis,
 * as points are fed in.
 */
using System;
using System.Numerics;

namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector
{
    public class BBox3D
    {
        private Vector3 _min;
        private Vector3 _max;

        /// <summary>
        /// Starts inverted, with min at float.MaxValue and max at float.MinValue, so the first
        /// point becomes both corners; until then Min exceeds Max on every axis.
        /// </summary>
        public BBox3D()
        {
            _min = new Vector3(Single.MaxValue);
            _max = new Vector3(Single.MinValue);
        }

        public Vector3 Max => _max;

        public Vector3 Min => _min;

        public void UpdateMaxPoint(Vector3 vector)
        {
            _max = Vector3.Max(_max, vector);
        }

        public void UpdateMinPoint(Vector3 vector)
        {
            _min = Vector3.Min(_min, vector);
        }

        public void UpdateMinMaxPoint(Vector3 point)
        {
            UpdateMaxPoint(point);
            UpdateMinPoint(point);
        }
    }
}
