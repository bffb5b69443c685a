// A stand-in for ArcObjects, not the real library: the bridge between the stand-in geometries and NetTopologySuite (WKT storage, spatial references by code).
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Nts = NetTopologySuite.Geometries;

namespace ESRI.ArcGIS.Geometry
{
    /// <summary>
    /// Stand-in internals: converts between the ArcObjects-like geometries here and NetTopologySuite
    /// geometries and WKT, and gives spatial references by WKID. Used by the geodatabase stand-in
    /// (shape storage, spatial filters).
    /// </summary>
    public static class NtsBridge
    {
        internal static readonly GeometryFactory Factory = new GeometryFactory();

        /// <summary>A new NTS geometry (a copy, free to change) for the geometry; SRID is the WKID. Null gives null.</summary>
        public static Nts.Geometry ToNts(IGeometry g)
        {
            if (g == null)
            {
                return null;
            }
            var copy = Shared(g).Copy();
            copy.SRID = g.SpatialReference.FactoryCode;
            return copy;
        }

        /// <summary>
        /// A geometry for an NTS geometry: polygon/multipolygon -> PolygonClass, line/multiline -> PolylineClass,
        /// point -> PointClass, multipoint -> MultipointClass; a mixed collection takes the parts of its
        /// highest dimension; an empty collection gives an empty GeometryBagClass. Null gives null.
        /// ZAware/MAware follow the coordinates' Z and M values.
        /// </summary>
        public static IGeometry FromNts(Nts.Geometry g, ISpatialReference sr)
        {
            if (g == null)
            {
                return null;
            }
            esriGeometryType kind;
            if (g is Nts.Polygon || g is MultiPolygon)
            {
                kind = esriGeometryType.esriGeometryPolygon;
            }
            else if (g is LineString || g is MultiLineString)
            {
                kind = esriGeometryType.esriGeometryPolyline;
            }
            else if (g is Nts.Point)
            {
                kind = esriGeometryType.esriGeometryPoint;
            }
            else if (g is MultiPoint)
            {
                kind = esriGeometryType.esriGeometryMultipoint;
            }
            else if (g.IsEmpty)
            {
                kind = esriGeometryType.esriGeometryBag;
            }
            else
            {
                kind = g.Dimension == Dimension.Surface ? esriGeometryType.esriGeometryPolygon
                    : g.Dimension == Dimension.Curve ? esriGeometryType.esriGeometryPolyline
                    : esriGeometryType.esriGeometryMultipoint;
            }
            return Make(g, kind, sr);
        }

        /// <summary>
        /// Reads a geometry from WKT (null or blank gives null). For a point, multipoint, polyline, polygon
        /// or envelope type the result is of that kind, made from the WKT's parts of that dimension
        /// (empty when there are none); other types go by the WKT itself.
        /// </summary>
        public static IGeometry FromWkt(string wkt, esriGeometryType type, ISpatialReference sr)
        {
            if (string.IsNullOrWhiteSpace(wkt))
            {
                return null;
            }
            var g = new WKTReader(Factory.GeometryServices).Read(wkt);
            switch (type)
            {
                case esriGeometryType.esriGeometryPoint:
                case esriGeometryType.esriGeometryMultipoint:
                case esriGeometryType.esriGeometryPolyline:
                case esriGeometryType.esriGeometryPolygon:
                case esriGeometryType.esriGeometryEnvelope:
                    return Make(g, type, sr);
                default:
                    return FromNts(g, sr);
            }
        }

        /// <summary>WKT of the geometry with Z and/or M ordinates when it is Z/M-aware (null gives null).</summary>
        public static string ToWkt(IGeometry g)
        {
            if (g == null)
            {
                return null;
            }
            var gb = AsBase(g);
            var ordinates = Ordinates.XY;
            if (gb.ZAware)
            {
                ordinates |= Ordinates.Z;
            }
            if (gb.MAware)
            {
                ordinates |= Ordinates.M;
            }
            var writer = new WKTWriter(2 + (gb.ZAware ? 1 : 0) + (gb.MAware ? 1 : 0)) { OutputOrdinates = ordinates };
            return writer.Write(gb.NtsShape);
        }

        /// <summary>The spatial reference for a WKID; 0 gives the unknown one (Name "Unknown").</summary>
        public static ISpatialReference SpatialReferenceFromCode(int wkid)
        {
            if (wkid <= 0)
            {
                return new UnknownCoordinateSystem();
            }
            string name;
            if (SpatialReferenceEnvironment.GeographicNames.TryGetValue(wkid, out name))
            {
                return new GeographicCoordinateSystem(wkid, name);
            }
            return new SpatialReferenceEnvironment().CreateProjectedCoordinateSystem(wkid);
        }

        // ---- internals ----

        internal static GeometryBase AsBase(IGeometry g)
        {
            var gb = g as GeometryBase;
            if (gb == null)
            {
                throw new ArgumentException("The geometry is not one of the ArcObjects stand-in's geometries.");
            }
            return gb;
        }

        /// <summary>The geometry's cached NTS form, not to be changed.</summary>
        internal static Nts.Geometry Shared(IGeometry g)
        {
            if (g == null)
            {
                throw new ArgumentNullException("g");
            }
            return AsBase(g).NtsShape;
        }

        internal static GeometryBase Create(esriGeometryType kind)
        {
            switch (kind)
            {
                case esriGeometryType.esriGeometryPoint: return new PointClass();
                case esriGeometryType.esriGeometryMultipoint: return new MultipointClass();
                case esriGeometryType.esriGeometryPolyline: return new PolylineClass();
                case esriGeometryType.esriGeometryPolygon: return new PolygonClass();
                case esriGeometryType.esriGeometryEnvelope: return new EnvelopeClass();
                case esriGeometryType.esriGeometryPath: return new PathClass();
                case esriGeometryType.esriGeometryRing: return new RingClass();
                case esriGeometryType.esriGeometryLine: return new LineClass();
                case esriGeometryType.esriGeometryBag: return new GeometryBagClass();
                default: throw new ArgumentException("No geometry of type " + kind, "kind");
            }
        }

        /// <summary>A geometry of the given kind from the parts of <paramref name="g"/> of that kind's dimension.</summary>
        internal static GeometryBase Make(Nts.Geometry g, esriGeometryType kind, ISpatialReference sr)
        {
            var result = Create(kind);
            result.LoadNts(g);
            result.SpatialReference = sr;
            var coordinates = g.Coordinates;
            result.ZAware = coordinates.Any(c => !double.IsNaN(c.Z));
            result.MAware = coordinates.Any(c => !double.IsNaN(c.M));
            return result;
        }

        /// <summary>The non-collection parts of g of the given dimension (0 points, 1 lines, 2 polygons).</summary>
        internal static List<Nts.Geometry> Extract(Nts.Geometry g, int dimension)
        {
            var found = new List<Nts.Geometry>();
            Collect(g, dimension, found);
            return found;
        }

        private static void Collect(Nts.Geometry g, int dimension, List<Nts.Geometry> found)
        {
            if (g == null)
            {
                return;
            }
            if (g is GeometryCollection)
            {
                for (int i = 0; i < g.NumGeometries; i++)
                {
                    Collect(g.GetGeometryN(i), dimension, found);
                }
                return;
            }
            int own = g is Nts.Point ? 0 : g is LineString ? 1 : 2;
            if (own == dimension)
            {
                found.Add(g);
            }
        }

        /// <summary>The NTS form of a rectangle (a point or a line when it has no width or height), in XYZM coordinates.</summary>
        internal static Nts.Geometry Box(double xMin, double yMin, double xMax, double yMax)
        {
            Func<double, double, Coordinate> at = (x, y) => new CoordinateZM(x, y, Coordinate.NullOrdinate, Coordinate.NullOrdinate);
            if (xMin == xMax && yMin == yMax)
            {
                return Factory.CreatePoint(at(xMin, yMin));
            }
            if (xMin == xMax || yMin == yMax)
            {
                return Factory.CreateLineString(new[] { at(xMin, yMin), at(xMax, yMax) });
            }
            return Factory.CreatePolygon(new[] { at(xMin, yMin), at(xMin, yMax), at(xMax, yMax), at(xMax, yMin), at(xMin, yMin) });
        }

        /// <summary>
        /// The NTS coordinate for a stored vertex. Always XYZM (Z/M NaN unless the geometry is Z/M-aware):
        /// NTS overlays fail when plain XY and XYZ coordinates meet in one operation.
        /// </summary>
        internal static Coordinate ToNtsCoordinate(CoordinateZM c, bool zAware, bool mAware)
        {
            return new CoordinateZM(c.X, c.Y, zAware ? c.Z : Coordinate.NullOrdinate, mAware ? c.M : Coordinate.NullOrdinate);
        }
    }
}
