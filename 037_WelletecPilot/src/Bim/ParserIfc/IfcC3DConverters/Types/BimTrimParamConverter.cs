/*
 * Converts a trim amount into a curve parameter value by using it up across curves of several
 * kinds. SetTrimm must be called first: it stores the amount and clears the running result. Each
 * Trim call picks a method by the curve's space type. That method takes as much of the remaining
 * amount as the curve's parameter range allows and adds the parameter equivalent to the result.
 * Whatever is left stays for the next call or for GetResidue. Arc-based curves read the amount
 * through the angle factor, and line segments through the ratio of parameter length to metric
 * length.
 */
using System;
using Net;

namespace Welletec.Pilot.Bim.ParserIfc.IfcC3DConverters.Types
{
    public class BimTrimParamConverter
    {
        public BimTrimParamConverter(double angleFactor)
        {
            _angleFactor = angleFactor;
        }

        public void SetTrimm(double trim)
        {
            _trimResult = 0;
            _trim = trim;
        }

        private double GetAngle(double angle)
        {
            return angle * _angleFactor;
        }

        private double GetRawAngle(double radiansAngle)
        {
            // A factor that is effectively zero would divide by zero, so this returns 0, and an
            // arc that is too short then takes nothing off the remaining amount.
            if (System.Math.Abs(_angleFactor) > double.Epsilon)
                return (radiansAngle / _angleFactor);
            else
                return 0;
        }

        public double GetResidue()
        {
            return _trim;
        }

        public double Trim(MbCurve3D baseCurve)
        {
            // Each known kind is wrapped in its typed class and then used up; any other kind
            // returns the current result and leaves the remaining amount untouched.
            switch (baseCurve.GetMbSpaceItem().IsA())
            {
                case MbeSpaceType.c3d_line:
                {
                    MbLine3D line = MbLine3D.CreateByNative(baseCurve.Downcast(CstTypes.MB_RT_MBLINE3D), baseCurve);
                    return Trim(line);
                }
                case MbeSpaceType.c3d_surfaceCurve:
                {
                    MbSurfaceCurve curve = MbSurfaceCurve.CreateByNative(
                        baseCurve.Downcast(CstTypes.MB_RT_MBSURFACECURVE), baseCurve);
                    return Trim(curve);
                }
                case MbeSpaceType.c3d_polyline:
                {
                    MbPolyline3D polyline = MbPolyline3D.CreateByNative(baseCurve.Downcast(CstTypes.MB_RT_MBPOLYLINE3D),
                        baseCurve);
                    return Trim(polyline);
                }
                case MbeSpaceType.c3d_arc:
                {
                    MbArc3D arc = MbArc3D.CreateByNative(baseCurve.Downcast(CstTypes.MB_RT_MBARC3D), baseCurve);
                    return Trim(arc);
                }
                case MbeSpaceType.c3d_contour:
                {
                    MbContour3D contour =
                        MbContour3D.CreateByNative(baseCurve.Downcast(CstTypes.MB_RT_MBCONTOUR3D), baseCurve);
                    return Trim(contour);
                }
                case MbeSpaceType.c3d_line_segment:
                {
                    MbLineSegment3D segment =
                        MbLineSegment3D.CreateByNative(baseCurve.Downcast(CstTypes.MB_RT_MBLINESEGMENT3D), baseCurve);
                    return Trim(segment);
                }
                case MbeSpaceType.c3d_trimmedCurve:
                {
                    MbTrimmedCurve3D trimmed = MbTrimmedCurve3D.CreateByNative(
                        baseCurve.Downcast(CstTypes.MB_RT_MBTRIMMEDCURVE3D), baseCurve);
                    return Trim(trimmed);
                }
                default:
                    return _trimResult;
            }
        }

        private double Trim(MbLine3D line)
        {
            // A line takes the whole remaining amount with no cap, so nothing is left for later
            // curves.
            _trimResult += _trim;
            _trim = 0;
            return _trimResult;
        }

        private double Trim(MbSurfaceCurve curve)
        {
            _trimResult += _trim;
            _trim = 0;
            return _trimResult;
        }

        private double Trim(MbPolyline3D iPolyline)
        {
            // The parameter range is one per gap between vertices: with 5 points at most 4 is
            // taken, so an amount of 6 adds 4 and leaves 2.
            var parameterTo = iPolyline.GetMbPolyCurve3D().GetPointsCount() - 1.0;
            var toMove = System.Math.Min(_trim, parameterTo);
            _trimResult += toMove;
            _trim -= toMove;
            return _trimResult;
        }

        private double Trim(MbArc3D arc)
        {
            // Example with factor 2: an amount of 1 becomes angle 2; against a parameter length of
            // 1.5 the result grows by 1.5 and the amount drops by 1.5 / 2 = 0.75, leaving 0.25.
            double angle = GetAngle(_trim);
            double max = arc.GetMbCurve3D().GetParamLength();
            if (angle < max)
            {
                _trim = 0;
                _trimResult += angle;
            }
            else
            {
                _trim -= GetRawAngle(max);
                _trimResult += max;
            }

            return _trimResult;
        }

        private double Trim(MbContour3D contour)
        {
            // Each segment goes back through the public dispatcher, so a contour may mix segment
            // kinds; once the amount is used up, later segments add nothing.
            for (ulong it = 0; it < contour.GetSegmentsCount(); it++)
            {
                Trim(contour.GetSegment(it));
            }

            return _trimResult;
        }

        private double Trim(MbLineSegment3D segment)
        {
            MbCurve3D curve3D = segment.GetMbCurve3D();
            double length = curve3D.GetMetricLength();
            // tk converts metric distance to parameter units: metric length 10 with parameter
            // length 1 gives 0.1, so an amount of 4 adds 0.4 and leaves 0.
            var tk = curve3D.GetParamLength() / length;
            double toAdd = System.Math.Min(this._trim, length);
            _trim -= toAdd;
            _trimResult += toAdd*tk;

            return _trimResult;
        }

        private double Trim(MbTrimmedCurve3D trimmed)
        {
            MbCurve3D basis = trimmed.GetBasisCurve();
            double length = trimmed.GetMbCurve3D().GetParamLength();
            bool isArc = basis.GetMbSpaceItem().IsA() == MbeSpaceType.c3d_arc;
            // Only an arc basis is measured in angle; any other basis compares the amount directly
            // with the trimmed curve's parameter length.
            double trimm = isArc ? GetAngle(_trim) : _trim;
            if (trimm < length)
            {
                this._trimResult += trimm;
                this._trim = 0;
            }
            else
            {
                _trim -= isArc ? GetRawAngle(length) : length;
                _trimResult += length;
            }

            return _trimResult;
        }

        /// <summary>
        /// Remaining trim amount, which GetResidue reads back.
        /// </summary>
        private double _trim;
        private double _angleFactor;
        /// <summary>
        /// Parameter value built up since the last SetTrimm call.
        /// </summary>
        private double _trimResult;
    }
}
