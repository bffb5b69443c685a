// A stand-in for ArcObjects, not the real library: geometries made of vertices (polyline, polygon, multipoint, path, ring).
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.esriSystem;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries.Utilities;
using Nts = NetTopologySuite.Geometries;

namespace ESRI.ArcGIS.Geometry
{
    /// <summary>Stand-in internals: a geometry holding its vertices as a list of parts.</summary>
    public abstract class PointCollectionBase : GeometryBase, IPointCollection, IZ
    {
        internal readonly List<List<Nts.CoordinateZM>> Parts = new List<List<Nts.CoordinateZM>>();

        public int PointCount { get { return Parts.Sum(p => p.Count); } }

        /// <summary>A copy of vertex i (counted over all parts).</summary>
        public IPoint get_Point(int i)
        {
            if (i >= 0)
            {
                foreach (var part in Parts)
                {
                    if (i < part.Count)
                    {
                        return NewPoint(part[i]);
                    }
                    i -= part.Count;
                }
            }
            throw new ArgumentOutOfRangeException("i");
        }

        public IndexedView<IPoint> Point { get { return new IndexedView<IPoint>(get_Point); } }

        /// <summary>Adds a copy of the point at the end of the last part.</summary>
        public void AddPoint(IPoint inPoint)
        {
            if (inPoint == null)
            {
                throw new ArgumentNullException("inPoint");
            }
            // The point always lands at the end of the last part, because this stub's AddPoint
            // takes no before or after position; ArcObjects' AddPoint also accepts before and
            // after arguments that choose where the vertex goes.
            if (Parts.Count == 0)
            {
                Parts.Add(new List<Nts.CoordinateZM>());
            }
            Parts[Parts.Count - 1].Add(new Nts.CoordinateZM(inPoint.X, inPoint.Y, inPoint.Z, inPoint.M));
            Changed();
        }

        public void SetConstantZ(double zLevel)
        {
            foreach (var c in Parts.SelectMany(p => p))
            {
                c.Z = zLevel;
            }
            Changed();
        }

        public override bool IsEmpty { get { return PointCount == 0; } }

        public override void SetEmpty()
        {
            Parts.Clear();
            Changed();
        }

        internal Nts.Coordinate[] NtsCoordinates(List<Nts.CoordinateZM> part)
        {
            return part.Select(c => NtsBridge.ToNtsCoordinate(c, ZAware, MAware)).ToArray();
        }

        internal static List<Nts.CoordinateZM> PartOf(IEnumerable<Nts.Coordinate> coordinates)
        {
            return coordinates.Select(c => new Nts.CoordinateZM(c.X, c.Y, c.Z, c.M)).ToList();
        }
    }

    /// <summary>Stand-in internals: polylines, polygons, paths and rings.</summary>
    public abstract class PolycurveBase : PointCollectionBase, IPolycurve, ISegmentCollection, IGeometryCollection
    {
        public override esriGeometryDimension Dimension { get { return esriGeometryDimension.esriGeometry1Dimension; } }

        public double Length { get { return IsEmpty ? 0.0 : NtsShape.Length; } }

        public IPoint FromPoint
        {
            get
            {
                var part = Parts.FirstOrDefault(p => p.Count > 0);
                return part == null ? EmptyPoint() : NewPoint(part[0]);
            }
        }

        public IPoint ToPoint
        {
            get
            {
                var part = Parts.LastOrDefault(p => p.Count > 0);
                return part == null ? EmptyPoint() : NewPoint(part[part.Count - 1]);
            }
        }

        private PointClass EmptyPoint()
        {
            var point = new PointClass();
            point.CopyStateFrom(this);
            return point;
        }

        public void QueryPointAndDistance(esriSegmentExtension extension, IPoint inPoint, bool asRatio, IPoint outPoint,
            ref double distanceAlongCurve, ref double distanceFromCurve, ref bool bRightSide)
        {
            CurveMath.QueryPointAndDistance(Parts, extension, inPoint, asRatio, outPoint,
                ref distanceAlongCurve, ref distanceFromCurve, ref bRightSide);
        }

        public override IPoint ReturnNearestPoint(IPoint p, esriSegmentExtension extension)
        {
            if (extension == esriSegmentExtension.esriNoExtension || IsEmpty)
            {
                return base.ReturnNearestPoint(p, extension);
            }
            var result = EmptyPoint();
            double along = 0, from = 0;
            bool right = false;
            QueryPointAndDistance(extension, p, false, result, ref along, ref from, ref right);
            return result;
        }

        // ---- ISegmentCollection: the straight segments between consecutive vertices of every part ----

        public int SegmentCount { get { return Parts.Sum(p => Math.Max(0, p.Count - 1)); } }

        /// <summary>
        /// Each call builds a new line, not the segment stored in the curve; in ArcObjects the
        /// returned segment is the curve's own, and changes to it are announced with
        /// SegmentsChanged.
        /// </summary>
        public ISegment get_Segment(int i)
        {
            if (i >= 0)
            {
                foreach (var part in Parts)
                {
                    int count = Math.Max(0, part.Count - 1);
                    if (i < count)
                    {
                        var line = new LineClass();
                        line.CopyStateFrom(this);
                        line.PutCoords(part[i], part[i + 1]);
                        return line;
                    }
                    i -= count;
                }
            }
            throw new ArgumentOutOfRangeException("i");
        }

        // ---- IGeometryCollection: the parts as paths (polylines) or rings (polygons) ----

        public int GeometryCount { get { return Parts.Count; } }

        public IGeometry get_Geometry(int i)
        {
            var part = Parts[i];
            PolycurveBase single = GeometryType == esriGeometryType.esriGeometryPolygon || GeometryType == esriGeometryType.esriGeometryRing
                ? (PolycurveBase)new RingClass()
                : new PathClass();
            single.CopyStateFrom(this);
            // The new part gets fresh copies of the vertices, so edits to the returned path or
            // ring never reach this geometry. ArcObjects returns the stored part itself, which is
            // why it offers GeometriesChanged.
            single.Parts.Add(part.Select(c => new Nts.CoordinateZM(c.X, c.Y, c.Z, c.M)).ToList());
            return single;
        }

        public IndexedView<IGeometry> Geometry { get { return new IndexedView<IGeometry>(get_Geometry); } }

        /// <summary>Adds the parts of a path, ring, polyline or polygon (or the points of any point collection) as new parts.</summary>
        public void AddGeometry(IGeometry inGeometry)
        {
            // New parts are always appended and hold copies of the added vertices. ArcObjects'
            // AddGeometry also takes before and after positions and keeps the added part itself
            // rather than a copy.
            var curve = inGeometry as PolycurveBase;
            if (curve != null)
            {
                foreach (var part in curve.Parts)
                {
                    Parts.Add(part.Select(c => new Nts.CoordinateZM(c.X, c.Y, c.Z, c.M)).ToList());
                }
            }
            else if (inGeometry is IPointCollection)
            {
                var points = (IPointCollection)inGeometry;
                var part = new List<Nts.CoordinateZM>();
                for (int i = 0; i < points.PointCount; i++)
                {
                    var p = points.get_Point(i);
                    part.Add(new Nts.CoordinateZM(p.X, p.Y, p.Z, p.M));
                }
                Parts.Add(part);
            }
            else
            {
                throw new ArgumentException("Only paths, rings and point collections can be added as parts.", "inGeometry");
            }
            Changed();
        }

        // ---- shared building blocks ----

        /// <summary>One NTS line per part (a one-vertex part becomes a zero-length line).</summary>
        internal List<Nts.LineString> BuildLines()
        {
            var lines = new List<Nts.LineString>();
            foreach (var part in Parts.Where(p => p.Count > 0))
            {
                var coords = NtsCoordinates(part);
                if (coords.Length == 1)
                {
                    coords = new[] { coords[0], coords[0].Copy() };
                }
                lines.Add(NtsBridge.Factory.CreateLineString(coords));
            }
            return lines;
        }

        /// <summary>Closed NTS rings of the parts that have at least three distinct vertices.</summary>
        internal List<Nts.LinearRing> BuildRings()
        {
            var rings = new List<Nts.LinearRing>();
            foreach (var part in Parts)
            {
                var coords = NtsCoordinates(part).ToList();
                if (coords.Select(c => new Nts.Coordinate(c.X, c.Y)).Distinct().Count() < 3)
                {
                    continue;
                }
                if (!coords[0].Equals2D(coords[coords.Count - 1]))
                {
                    coords.Add(coords[0].Copy());
                }
                rings.Add(NtsBridge.Factory.CreateLinearRing(coords.ToArray()));
            }
            return rings;
        }

        internal void LoadLines(Nts.Geometry g)
        {
            Parts.Clear();
            foreach (var line in NtsBridge.Extract(g, 1))
            {
                Parts.Add(PartOf(line.Coordinates));
            }
            Changed();
        }

        /// <summary>Drops repeated vertices and parts with fewer than two vertices.</summary>
        internal void SimplifyLines()
        {
            var kept = new List<List<Nts.CoordinateZM>>();
            foreach (var part in Parts)
            {
                var clean = new List<Nts.CoordinateZM>();
                foreach (var c in part)
                {
                    // Repeats are found by exact 2D equality, with no cluster tolerance;
                    // ArcObjects' Simplify also merges vertices that lie within the spatial
                    // reference's XY tolerance.
                    if (clean.Count == 0 || !clean[clean.Count - 1].Equals2D(c))
                    {
                        clean.Add(c);
                    }
                }
                if (clean.Count >= 2)
                {
                    kept.Add(clean);
                }
            }
            Parts.Clear();
            Parts.AddRange(kept);
            Changed();
            IsKnownSimple = true;
        }
    }

    public class Polyline : PolycurveBase, IPolyline
    {
        public override esriGeometryType GeometryType { get { return esriGeometryType.esriGeometryPolyline; } }

        internal override Nts.Geometry BuildNts()
        {
            var lines = BuildLines();
            if (lines.Count == 0)
            {
                return NtsBridge.Factory.CreateLineString();
            }
            if (lines.Count == 1)
            {
                return lines[0];
            }
            return NtsBridge.Factory.CreateMultiLineString(lines.ToArray());
        }

        internal override void LoadNts(Nts.Geometry g)
        {
            LoadLines(g);
        }

        public override void Simplify()
        {
            SimplifyLines();
        }
    }

    public class PolylineClass : Polyline { }

    public class Polygon : PolycurveBase, IArea
    {
        public override esriGeometryType GeometryType { get { return esriGeometryType.esriGeometryPolygon; } }
        public override esriGeometryDimension Dimension { get { return esriGeometryDimension.esriGeometry2Dimension; } }

        public double Area { get { return IsEmpty ? 0.0 : NtsShape.Area; } }

        /// <summary>
        /// Rings are grouped by nesting: a ring inside an even number of other rings is an outer ring,
        /// one inside an odd number is a hole of the smallest outer ring around it.
        /// </summary>
        internal override Nts.Geometry BuildNts()
        {
            var rings = BuildRings();
            if (rings.Count == 0)
            {
                return NtsBridge.Factory.CreatePolygon();
            }
            if (rings.Count == 1)
            {
                return NtsBridge.Factory.CreatePolygon(rings[0]);
            }
            var areas = rings.Select(r => NtsBridge.Factory.CreatePolygon(r)).ToList();
            var containers = new List<List<int>>();
            for (int i = 0; i < rings.Count; i++)
            {
                var around = new List<int>();
                for (int j = 0; j < rings.Count; j++)
                {
                    if (i != j && areas[j].Area > areas[i].Area
                        && areas[j].EnvelopeInternal.Covers(areas[i].EnvelopeInternal) && areas[j].Covers(areas[i]))
                    {
                        around.Add(j);
                    }
                }
                containers.Add(around);
            }
            var holes = new Dictionary<int, List<Nts.LinearRing>>();
            for (int i = 0; i < rings.Count; i++)
            {
                if (containers[i].Count % 2 == 0)
                {
                    holes[i] = new List<Nts.LinearRing>();
                }
            }
            for (int i = 0; i < rings.Count; i++)
            {
                if (containers[i].Count % 2 == 1)
                {
                    int depth = containers[i].Count - 1;
                    int shell = containers[i].Where(j => containers[j].Count == depth).OrderBy(j => areas[j].Area).First();
                    holes[shell].Add(rings[i]);
                }
            }
            var polygons = holes.OrderBy(h => h.Key)
                .Select(h => NtsBridge.Factory.CreatePolygon(rings[h.Key], h.Value.ToArray()))
                .ToArray();
            return polygons.Length == 1 ? (Nts.Geometry)polygons[0] : NtsBridge.Factory.CreateMultiPolygon(polygons);
        }

        /// <summary>Each polygon's outer ring is stored clockwise and its holes counter-clockwise, as ArcObjects does.</summary>
        internal override void LoadNts(Nts.Geometry g)
        {
            Parts.Clear();
            foreach (Nts.Polygon polygon in NtsBridge.Extract(g, 2))
            {
                if (polygon.IsEmpty)
                {
                    continue;
                }
                Parts.Add(Oriented(polygon.ExteriorRing.Coordinates, false));
                foreach (var hole in polygon.InteriorRings)
                {
                    Parts.Add(Oriented(hole.Coordinates, true));
                }
            }
            Changed();
        }

        private static List<Nts.CoordinateZM> Oriented(Nts.Coordinate[] ring, bool counterClockwise)
        {
            var part = PartOf(ring);
            if (ring.Length >= 4 && Orientation.IsCCW(ring) != counterClockwise)
            {
                part.Reverse();
            }
            return part;
        }

        /// <summary>Repairs the polygon (self-intersections, overlapping parts, ring order) with the NTS geometry fixer.</summary>
        public override void Simplify()
        {
            LoadNts(GeometryFixer.Fix(NtsShape));
            IsKnownSimple = true;
        }
    }

    public class PolygonClass : Polygon { }

    /// <summary>One part of a polyline.</summary>
    public class PathClass : PolycurveBase
    {
        public override esriGeometryType GeometryType { get { return esriGeometryType.esriGeometryPath; } }

        internal override Nts.Geometry BuildNts()
        {
            var lines = BuildLines();
            return lines.Count == 0 ? NtsBridge.Factory.CreateLineString() : lines[0];
        }

        internal override void LoadNts(Nts.Geometry g)
        {
            LoadLines(g);
            if (Parts.Count > 1)
            {
                Parts.RemoveRange(1, Parts.Count - 1);
            }
        }

        public override void Simplify()
        {
            SimplifyLines();
        }
    }

    /// <summary>One ring of a polygon.</summary>
    public class RingClass : PolycurveBase
    {
        public override esriGeometryType GeometryType { get { return esriGeometryType.esriGeometryRing; } }

        internal override Nts.Geometry BuildNts()
        {
            var rings = BuildRings();
            if (rings.Count > 0)
            {
                return rings[0];
            }
            var lines = BuildLines();
            return lines.Count == 0 ? NtsBridge.Factory.CreateLineString() : lines[0];
        }

        internal override void LoadNts(Nts.Geometry g)
        {
            LoadLines(g);
            if (Parts.Count > 1)
            {
                Parts.RemoveRange(1, Parts.Count - 1);
            }
        }
    }

    public class MultipointClass : PointCollectionBase, IGeometryCollection
    {
        public override esriGeometryType GeometryType { get { return esriGeometryType.esriGeometryMultipoint; } }
        public override esriGeometryDimension Dimension { get { return esriGeometryDimension.esriGeometry0Dimension; } }

        public int GeometryCount { get { return PointCount; } }

        public IGeometry get_Geometry(int i) { return get_Point(i); }

        public IndexedView<IGeometry> Geometry { get { return new IndexedView<IGeometry>(get_Geometry); } }

        public void AddGeometry(IGeometry inGeometry)
        {
            // As in AddPoint, there is no before or after position here, unlike ArcObjects'
            // AddGeometry.
            var point = inGeometry as IPoint;
            if (point == null)
            {
                throw new ArgumentException("Only points can be added to a multipoint.", "inGeometry");
            }
            AddPoint(point);
        }

        internal override Nts.Geometry BuildNts()
        {
            var points = Parts.SelectMany(p => NtsCoordinates(p)).Select(c => NtsBridge.Factory.CreatePoint(c)).ToArray();
            return NtsBridge.Factory.CreateMultiPoint(points);
        }

        internal override void LoadNts(Nts.Geometry g)
        {
            Parts.Clear();
            var points = NtsBridge.Extract(g, 0).Where(p => !p.IsEmpty).Select(p => p.Coordinate).ToList();
            if (points.Count > 0)
            {
                Parts.Add(PartOf(points));
            }
            Changed();
        }

        /// <summary>Drops repeated points.</summary>
        public override void Simplify()
        {
            var kept = new List<Nts.CoordinateZM>();
            foreach (var c in Parts.SelectMany(p => p))
            {
                // Only exactly equal X and Y count as duplicates, whereas ArcObjects removes
                // points within the XY tolerance.
                if (!kept.Any(k => k.Equals2D(c)))
                {
                    kept.Add(c);
                }
            }
            Parts.Clear();
            if (kept.Count > 0)
            {
                Parts.Add(kept);
            }
            Changed();
            IsKnownSimple = true;
        }
    }
}
