/*
 * Maps each point property semantics to an empty ValueBuffer of a fixed element type. That element
 * type is the T that ValueBufferSet.Append must be called with for the property. Append casts the
 * stored buffer to ValueBuffer<T>, so passing arrays of another type throws InvalidCastException.
 */
using System;

namespace Welletec.Pilot.BimServer.ParserCloudPoints.E57
{
    static class Utils
    {
        /// <summary>
        /// Creates an empty buffer whose element type is T, returned through the untyped
        /// IValueBuffer interface.
        /// </summary>
        public static IValueBuffer ValueBuffer<T>() => new ValueBuffer<T>();

        /// <summary>
        /// Element types by group: Cartesian and spherical coordinates and timestamps are double,
        /// color channels and invalid-state flags are byte, and row, column and return indices are
        /// uint. Intensity and classification are int, and normals are float. A double buffer for
        /// CartesianX, for example, only accepts double[] in Append.
        /// </summary>
        public static IValueBuffer ValueBuffer(PointPropertySemantics sem)
        {
            switch (sem)
            {
                case PointPropertySemantics.CartesianInvalidState: return ValueBuffer<byte>();
                case PointPropertySemantics.CartesianX: return ValueBuffer<double>();
                case PointPropertySemantics.CartesianY: return ValueBuffer<double>();
                case PointPropertySemantics.CartesianZ: return ValueBuffer<double>();
                case PointPropertySemantics.ColorBlue: return ValueBuffer<byte>();
                case PointPropertySemantics.ColorGreen: return ValueBuffer<byte>();
                case PointPropertySemantics.ColorRed: return ValueBuffer<byte>();
                case PointPropertySemantics.ColumnIndex: return ValueBuffer<uint>();
                case PointPropertySemantics.Intensity: return ValueBuffer<int>();
                case PointPropertySemantics.IsColorInvalid: return ValueBuffer<byte>();
                case PointPropertySemantics.IsIntensityInvalid: return ValueBuffer<byte>();
                case PointPropertySemantics.IsTimeStampInvalid: return ValueBuffer<byte>();
                case PointPropertySemantics.NormalX: return ValueBuffer<float>();
                case PointPropertySemantics.NormalY: return ValueBuffer<float>();
                case PointPropertySemantics.NormalZ: return ValueBuffer<float>();
                case PointPropertySemantics.ReturnCount: return ValueBuffer<uint>();
                case PointPropertySemantics.ReturnIndex: return ValueBuffer<uint>();
                case PointPropertySemantics.RowIndex: return ValueBuffer<uint>();
                case PointPropertySemantics.SphericalAzimuth: return ValueBuffer<double>();
                case PointPropertySemantics.SphericalElevation: return ValueBuffer<double>();
                case PointPropertySemantics.SphericalInvalidState: return ValueBuffer<byte>();
                case PointPropertySemantics.SphericalRange: return ValueBuffer<double>();
                case PointPropertySemantics.TimeStamp: return ValueBuffer<double>();
                case PointPropertySemantics.Classification: return ValueBuffer<int>();
                // An unlisted semantics throws here, so constructing a ValueBufferSet with such a
                // key fails at once.
                default: throw new NotImplementedException($"Unknown PointPropertySemantics \"{sem}\".");
            }
        }
    }
}
