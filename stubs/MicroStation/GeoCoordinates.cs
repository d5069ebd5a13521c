// Stand-in for MicroStation's geographic coordinate systems: Bentley.GeoCoordinatesNET and the COM
// GCS of Bentley.Interop.MicroStationDGN. Conversions go through ProjNET. Key names: EPSG:4326 (its
// cartesian form is longitude/latitude in degrees) and the UTM zones EPSG:258NN and EPSG:326NN
// (ETRS89 is taken as WGS84).
using System;
using Bentley.DgnPlatformNET;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace Bentley.GeoCoordinatesNET
{
    public class BaseGCS
    {
        static readonly CoordinateTransformationFactory factory = new CoordinateTransformationFactory();
        readonly CoordinateSystem cartesian;
        readonly GeographicCoordinateSystem latLong;

        public BaseGCS(string keyName)
        {
            int code = int.Parse(keyName.Substring(keyName.IndexOf(':') + 1));
            // Any other key name throws NotSupportedException here, whereas MicroStation's
            // coordinate system library accepts many more key names.
            if (code == 4326) cartesian = GeographicCoordinateSystem.WGS84;
            else if (code / 100 == 258 || code / 100 == 326) cartesian = ProjectedCoordinateSystem.WGS84_UTM(code % 100, true);
            else throw new NotSupportedException("Coordinate system " + keyName);
            latLong = (cartesian as ProjectedCoordinateSystem)?.GeographicCoordinateSystem ?? (GeographicCoordinateSystem)cartesian;
        }

        static double[] Transform(CoordinateSystem from, CoordinateSystem to, double x, double y) => factory.CreateFromCoordinateSystems(from, to).MathTransform.Transform(new[] { x, y });

        public StatusInt LatLongFromCartesian(ref GeoPoint outLatLong, ref DPoint3d inCartesian)
        {
            double[] p = Transform(cartesian, latLong, inCartesian.X, inCartesian.Y);
            outLatLong = new GeoPoint { Longitude = p[0], Latitude = p[1], Elevation = inCartesian.Z };
            return StatusInt.Success;
        }

        public StatusInt LatLongFromLatLong(ref GeoPoint outLatLong, ref GeoPoint inLatLong, BaseGCS destGcs)
        {
            double[] p = Transform(latLong, destGcs.latLong, inLatLong.Longitude, inLatLong.Latitude);
            outLatLong = new GeoPoint { Longitude = p[0], Latitude = p[1], Elevation = inLatLong.Elevation };
            return StatusInt.Success;
        }

        public StatusInt CartesianFromLatLong(ref DPoint3d outCartesian, ref GeoPoint inLatLong)
        {
            double[] p = Transform(latLong, cartesian, inLatLong.Longitude, inLatLong.Latitude);
            outCartesian = new DPoint3d(p[0], p[1], inLatLong.Elevation);
            return StatusInt.Success;
        }
    }

    public class DgnGCS : BaseGCS
    {
        DgnGCS(string keyName) : base(keyName) { }

        // The model's coordinate system, or null when its file is not stamped with one.
        public static DgnGCS FromModel(DgnModelRef modelRef, bool primaryCoordSys)
        {
            string key = ((DgnModel)modelRef).GcsKeyName;
            return string.IsNullOrEmpty(key) ? null : new DgnGCS(key);
        }
    }
}

namespace Bentley.Interop.MicroStationDGN
{
    using Bentley.GeoCoordinatesNET;

    public struct Point2d
    {
        public double X, Y;
    }

    public struct GeoPoint2D
    {
        public double Latitude, Longitude;
    }

    public class Application
    {
        public ModelReference ActiveModelReference { get; } = new ModelReference();
        public GeographicCoordinateSystem CreateGCSFromKeyName(string keyName) => new GeographicCoordinateSystem(new BaseGCS(keyName));
        public Point2d Point2dFromXY(double x, double y) => new Point2d { X = x, Y = y };
    }

    public class ModelReference
    {
        public GeographicCoordinateSystem GetGCS(bool primary)
        {
            DgnGCS gcs = DgnGCS.FromModel(Session.Instance.GetActiveDgnModelRef(), primary);
            return gcs == null ? null : new GeographicCoordinateSystem(gcs);
        }
    }

    public class GeographicCoordinateSystem
    {
        readonly BaseGCS gcs;
        internal GeographicCoordinateSystem(BaseGCS gcs) { this.gcs = gcs; }

        public GeoPoint2D LatLongFromCartesian2d(ref Point2d cartesian)
        {
            var point = new DPoint3d(cartesian.X, cartesian.Y);
            var latLong = new GeoPoint();
            gcs.LatLongFromCartesian(ref latLong, ref point);
            return new GeoPoint2D { Latitude = latLong.Latitude, Longitude = latLong.Longitude };
        }

        public GeoPoint2D LatLongFromLatLong2d(ref GeoPoint2D latLong, GeographicCoordinateSystem destGcs)
        {
            GeoPoint from = new GeoPoint { Latitude = latLong.Latitude, Longitude = latLong.Longitude }, to = new GeoPoint();
            gcs.LatLongFromLatLong(ref to, ref from, destGcs.gcs);
            return new GeoPoint2D { Latitude = to.Latitude, Longitude = to.Longitude };
        }

        public Point2d CartesianFromLatLong2d(ref GeoPoint2D latLong)
        {
            GeoPoint from = new GeoPoint { Latitude = latLong.Latitude, Longitude = latLong.Longitude };
            var point = new DPoint3d();
            gcs.CartesianFromLatLong(ref point, ref from);
            return new Point2d { X = point.X, Y = point.Y };
        }
    }
}
