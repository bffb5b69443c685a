/*
 * Exercises GeometryTools' intersect, union, difference, clip, buffer, nearest-point and
 * search-geometry helpers, plus ArcObjects line-angle and distance-along-curve queries, on small
 * shapes built in code. Pt, Shape, Square and Line take offsets from a fixed origin and stamp each
 * vertex and shape with one shared spatial reference. Def supplies a geometry definition with that
 * reference and the wanted result type. Each test checks areas, lengths or distances worked out by
 * hand from these offsets.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using GEOToolkitHelperTools.GeometryHelpers;
using Xunit;

namespace GEOToolkit.Tests
{
    /// <summary>GeometryTools (003) on shapes made here, in LKS-92 around x 500000, y 300000.</summary>
    public class GeometryHelpersTests
    {
        /// <summary>
        /// Every helper adds this origin, so tests write small offsets: Pt(30, 20) lies at 500030,
        /// 300020.
        /// </summary>
        internal const double X0 = 500000, Y0 = 300000;
        /// <summary>
        /// One reference object shared by every point, shape and definition, so operations never
        /// mix coordinate systems.
        /// </summary>
        internal static readonly ISpatialReference Lks = new SpatialReferenceEnvironmentClass().CreateProjectedCoordinateSystem(3059);

        internal static IPoint Pt(double x, double y)
        {
            var p = new PointClass();
            p.PutCoords(X0 + x, Y0 + y);
            p.SpatialReference = Lks;
            return p;
        }

        /// <summary>
        /// xy holds x, y offset pairs; an odd length throws on the unpaired last value, and g must
        /// be a point collection for the cast.
        /// </summary>
        internal static IGeometry Shape(IGeometry g, params double[] xy)
        {
            for (int i = 0; i < xy.Length; i += 2) ((IPointCollection)g).AddPoint(Pt(xy[i], xy[i + 1]));
            g.SpatialReference = Lks;
            return g;
        }

        internal static IGeometry Square(double x, double y, double s)
        {
            // Five vertices from the corner up, right, down and back to the start close the ring;
            // Square(0, 0, 10) has area 100.
            return Shape(new PolygonClass(), x, y, x, y + s, x + s, y + s, x + s, y, x, y);
        }

        internal static IGeometry Line(params double[] xy) { return Shape(new PolylineClass(), xy); }

        private static IGeometryDef Def(esriGeometryType type = esriGeometryType.esriGeometryPolygon)
        {
            return new GeometryDefClass { GeometryType = type, SpatialReference = Lks };
        }

        private static double Area(IGeometry g) { return ((IArea)g).Area; }

        private static void Near(double expected, double actual, double tolerance = 1)
        {
            Assert.InRange(actual, expected - tolerance, expected + tolerance);
        }

        [Fact]
        public void MyMegaIntersect_keeps_the_result_dimension_and_gives_null_without_overlap()
        {
            // 10 m squares shifted 5 m on both axes share a 5 x 5 block, so the intersection area
            // is 25.
            var area = GeometryTools.MyMegaIntersect(Square(0, 0, 10), Square(5, 5, 10), Def());
            Assert.Equal(esriGeometryType.esriGeometryPolygon, area.GeometryType);
            Assert.Equal(25, Area(area), 6);

            // The line runs from -5 to 15 across a square spanning 0..10, leaving 10 m inside; the
            // polyline definition asks for a line result.
            var inside = GeometryTools.MyMegaIntersect(Line(-5, 5, 15, 5), Square(0, 0, 10), Def(esriGeometryType.esriGeometryPolyline));
            Assert.Equal(esriGeometryType.esriGeometryPolyline, inside.GeometryType);
            Assert.Equal(10, ((IPolyline)inside).Length, 6);

            Assert.Null(GeometryTools.MyMegaIntersect(Square(0, 0, 10), Square(50, 50, 10), Def()));
        }

        [Fact]
        public void Unions_count_an_overlap_once()
        {
            // Two squares overlapping by a 5 x 10 strip give 100 + 100 - 50 = 150; adding a
            // disjoint third square gives 250.
            Assert.Equal(150, Area(GeometryTools.MyMegaUnion(Square(0, 0, 10), Square(5, 0, 10), Def())), 6);
            var list = new List<IGeometry> { Square(0, 0, 10), Square(5, 0, 10), Square(30, 0, 10) };
            Assert.Equal(250, Area(GeometryTools.MyMegaUnion(list, Def())), 6);

            // The diagonal overlap is only 25, so 100 + 100 - 25 + 100 = 275.
            var union = GeometryTools.ConstructUnion(new[] { Square(0, 0, 10), Square(5, 5, 10), Square(30, 0, 10) }, Def());
            Assert.Equal(esriGeometryType.esriGeometryPolygon, union.GeometryType);
            Assert.Equal(275, Area(union), 6);
        }

        [Fact]
        public void Diference_Clip_and_Buffer_do_the_geometry()
        {
            Assert.Equal(50, Area(GeometryTools.Diference(Square(0, 0, 10), Square(5, 0, 10), Def())), 6);
            // The 20 m square spans -5..15 and covers the whole 10 m square, so nothing remains
            // and the result is null.
            Assert.Null(GeometryTools.Diference(Square(0, 0, 10), Square(-5, -5, 20), Def()));

            var box = new EnvelopeClass();
            box.PutCoords(X0 - 5, Y0 - 5, X0 + 5, Y0 + 5);
            var square = Square(0, 0, 10);
            var clipped = GeometryTools.Clip(square, box, Def());
            // Clip returns the very object it was given, changed in place to the quarter inside
            // the box.
            Assert.Same(square, clipped);
            Assert.Equal(25, Area(clipped), 6);

            // A buffer is a polygon approximating the circle, so its area is compared within a
            // tolerance of 1 rather than exactly.
            var buffered = GeometryTools.Buffer(Pt(0, 0), 10);
            Near(Math.PI * 100, Area(buffered));
            Assert.Equal("LKS_1992_Latvia_TM", buffered.SpatialReference.Name);
        }

        [Fact]
        public void MyMegaNearest_gives_the_nearest_point_and_the_distance()
        {
            var road = Line(0, 0, 100, 0);
            var near = (IPoint)GeometryTools.MyMegaNearest(Pt(30, 20), road, Def(esriGeometryType.esriGeometryPolyline), out double distance);
            Assert.Equal(20, distance, 6);
            Assert.Equal(X0 + 30, near.X, 6);
            Assert.Equal(Y0, near.Y, 6);

            // A line source is measured from its vertex nearest to the other shape.
            near = (IPoint)GeometryTools.MyMegaNearest(Line(120, 50, 110, 5), road, Def(esriGeometryType.esriGeometryPolyline), out distance);
            // The nearest vertex (110, 5) lies past the road end at x 100, so the distance is
            // sqrt(10² + 5²).
            Assert.Equal(Math.Sqrt(10 * 10 + 5 * 5), distance, 6);
            Assert.Equal(X0 + 100, near.X, 6);
        }

        [Fact]
        public void GetSearchGeometry_buffers_points_and_polygons_only_when_asked()
        {
            var point = GeometryTools.GetSearchGeometry(Pt(0, 0));
            Assert.Equal(esriGeometryType.esriGeometryPolygon, point.GeometryType);
            Near(Math.PI * 100, Area(point));

            var square = Square(0, 0, 10);
            Assert.Same(square, GeometryTools.GetSearchGeometry(square));
            // A 5 m buffer on a 10 m square gives 100 + 4·50 + 25π ≈ 378.
            Assert.True(Area(GeometryTools.GetSearchGeometry(Square(0, 0, 10), 5, true)) > 300);

            var line = GeometryTools.GetSearchGeometry(Line(0, 0, 100, 0), 5);
            // A 100 m line buffered by 5 m is a 100 x 10 band plus two half-discs of radius 5.
            Near(100 * 10 + Math.PI * 25, Area(line));
        }

        [Fact]
        public void Line_angle_and_distance_along_a_curve()
        {
            var up = (ILine)((ISegmentCollection)Line(0, 0, 0, 10)).get_Segment(0);
            Assert.Equal(Math.PI / 2, up.Angle, 9);

            var curve = (IPolycurve)Line(0, 0, 10, 0, 10, 10);
            IPoint found = new PointClass();
            double along = 0, from = 0;
            bool right = false;
            // (12, 5) projects onto the second segment at (10, 5), which is 10 + 5 = 15 along the
            // curve and 2 away; passing false gives the distance along in map units, not as a
            // ratio.
            curve.QueryPointAndDistance(esriSegmentExtension.esriNoExtension, Pt(12, 5), false, found, ref along, ref from, ref right);
            Assert.Equal(15, along, 6);
            Assert.Equal(2, from, 6);
            Assert.Equal(Y0 + 5, found.Y, 6);
        }
    }
}
