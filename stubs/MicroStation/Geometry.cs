// Stand-in for MicroStation's Bentley.GeometryNET: the geometry types that DalveRia uses, with plain math.
using System;
using System.Collections.Generic;

namespace Bentley.GeometryNET
{
    public struct DPoint3d
    {
        public double X, Y, Z;
        public DPoint3d(double x, double y, double z = 0) { X = x; Y = y; Z = z; }
        public DPoint3d(DPoint3d point) : this(point.X, point.Y, point.Z) { }
        public void ScaleInPlace(double scale) { X *= scale; Y *= scale; Z *= scale; }
    }

    public struct GeoPoint
    {
        public double Latitude, Longitude, Elevation;
    }

    public struct DMatrix3d
    {
        public static DMatrix3d Identity => new DMatrix3d();
    }

    public struct Angle
    {
        public double Radians;
        public static Angle FromDegrees(double degrees) => new Angle { Radians = degrees * Math.PI / 180 };
    }

    public struct DSegment3d
    {
        public DPoint3d StartPoint, EndPoint;
        public DSegment3d(DPoint3d start, DPoint3d end) { StartPoint = start; EndPoint = end; }
    }

    public struct DEllipse3d
    {
        public DPoint3d Center, Vector0, Vector90;
        public Angle Sweep;
        public bool IsFull() => Math.Abs(Sweep.Radians) >= 2 * Math.PI;
        public DPoint3d PointAtAngle(Angle angle)
        {
            double c = Math.Cos(angle.Radians), s = Math.Sin(angle.Radians);
            return new DPoint3d(Center.X + c * Vector0.X + s * Vector90.X, Center.Y + c * Vector0.Y + s * Vector90.Y, Center.Z + c * Vector0.Z + s * Vector90.Z);
        }
    }

    public class FacetOptions { }

    public class CurvePrimitive
    {
        public enum CurvePrimitiveType { Line, LineString, Arc }
        readonly CurvePrimitiveType type;
        readonly List<DPoint3d> points;
        internal CurvePrimitive(CurvePrimitiveType type, IEnumerable<DPoint3d> points) { this.type = type; this.points = new List<DPoint3d>(points); }
        public CurvePrimitiveType GetCurvePrimitiveType() => type;
        /// <summary>
        /// Always false, whereas MicroStation fills the ellipse for an arc primitive; no primitive
        /// built here is an arc.
        /// </summary>
        public bool TryGetArc(ref DEllipse3d arc) => false;
        public bool TryGetLine(ref DSegment3d segment)
        {
            if (type != CurvePrimitiveType.Line) return false;
            segment = new DSegment3d(points[0], points[1]);
            return true;
        }
        public bool TryGetLineString(List<DPoint3d> lineString)
        {
            lineString.AddRange(points);
            return type == CurvePrimitiveType.LineString;
        }
        /// <summary>
        /// The point is taken on the chord from the first to the last point, whereas MicroStation
        /// measures the fraction along the whole line string; for a line both agree.
        /// </summary>
        public bool FractionToPoint(double fraction, out DPoint3d point)
        {
            DPoint3d a = points[0], b = points[points.Count - 1];
            point = new DPoint3d(a.X + fraction * (b.X - a.X), a.Y + fraction * (b.Y - a.Y), a.Z + fraction * (b.Z - a.Z));
            return true;
        }
    }

    public class CurveVector : List<CurvePrimitive>
    {
        // Lines and line strings are already stroked.
        public CurveVector Stroke(FacetOptions options) => this;
    }
}
