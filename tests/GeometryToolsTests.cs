using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AreaCalculator.Entity;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using GallaDex.Interfaces;
using GEOToolkitForArcGIS.Geoprocessing;
using Xunit;

namespace GEOToolkit.Tests
{
    /// <summary>
    /// The geometry tools and the area calculator on the sample data: roads 1 Main Street (x 500000..500400 at
    /// y 300500, WIDTH 10), 2 North Road (x 500400, y 300500..300900, 8), 3 Bend Lane (no WIDTH; up at 45 degrees, then
    /// down), 4 Mill Lane (x 500100, y 300200..300700, 6), 5 Field Lane (y 300450, x 500000..500300, no WIDTH).
    /// </summary>
    public class GeometryToolsTests
    {
        private static List<IRow> Rows(Sample s, string table)
        {
            var rows = new List<IRow>();
            ICursor cursor = s.Table(table).Search(null, false);
            for (IRow row = cursor.NextRow(); row != null; row = cursor.NextRow()) rows.Add(row);
            return rows;
        }

        private static object Val(IRow row, string field)
        {
            object value = row.get_Value(row.Fields.FindField(field));
            return value is DBNull ? null : value;
        }

        private static double Num(IRow row, string field) { return Convert.ToDouble(Val(row, field)); }

        private static IGeometry Shape(IRow row) { return ((IFeature)row).Shape; }

        private static (int Code, string Output) Ok(params string[] args)
        {
            return Ok(null, args);
        }

        private static (int Code, string Output) Ok(Action<IArray> beforeExecute, params string[] args)
        {
            var run = Sample.Run(beforeExecute, args);
            Assert.True(run.Code == 0, run.Output);
            return run;
        }

        /// <summary>The feature layer of parameter index, as the tool decodes it (to select or query in it).</summary>
        private static FeatureLayerClass Layer(IArray parameters, int index)
        {
            return (FeatureLayerClass)new GPUtilitiesClass().DecodeLayer(((IGPParameter)parameters.get_Element(index)).Value);
        }

        private static readonly string[] AreaFields = { "MAIN_HA", "LOCAL_HA", "LANE_HA", "PRIO2_HA", "PRIO1_HA", "COVERED_HA", "FREE_HA" };

        // Parcel "Crossing" (200 x 200 m): Main Street's 10 m band (2000 m2), Mill Lane's 6 m band (1200) and Field Lane's
        // 8 m lane band (1600) cross it; priority 2 (main) less what priority 1 covers (60), priority 1 = 1200 + 1600 - 48.
        private static readonly double[] CrossingHa = { 0.2, 0.12, 0.16, 0.194, 0.2752, 0.4692, 3.5308 };

        private static void AssertAreas(IRow row, double[] expected, double divide = 1)
        {
            for (int i = 0; i < AreaFields.Length; i++)
                Assert.True(Math.Abs(expected[i] * divide - Num(row, AreaFields[i])) < 1e-3 * divide, AreaFields[i] + " = " + Num(row, AreaFields[i]));
        }

        [Fact]
        public void AreaCalculatorWritesElementPriorityCoveredAndFreeHectares()
        {
            using var s = new Sample();
            Ok("AreaCalculator", s.Path_("road_areas"));
            var rows = Rows(s, "road_areas");
            AssertAreas(rows[0], CrossingHa);
            // "Meadow" (1 ha) is out of reach of every road
            AssertAreas(rows[1], new[] { 0, 0, 0, 0, 0, 0, 1.0 });
        }

        [Fact]
        public void AreaCalculatorDebugScenarioWritesEachStepIntoANewGeodatabase()
        {
            using var s = new Sample();
            string temp = Path.GetTempPath();
            var before = Directory.GetDirectories(temp, "AreaCalcTempDB*.gdb");
            Ok("AreaCalculator", s.Path_("road_areas_debug"));
            var made = Directory.GetDirectories(temp, "AreaCalcTempDB*.gdb").Except(before).ToList();
            try
            {
                Assert.Single(made);
                AssertAreas(Rows(s, "road_areas_debug")[0], CrossingHa);
                var steps = new List<string>();
                ICursor cursor = ((ITable)FileStore.OpenDataset(Path.Combine(made[0], "TmpAreaCalcResults"))).Search(null, false);
                for (IRow row = cursor.NextRow(); row != null; row = cursor.NextRow())
                {
                    Assert.Equal(1, Convert.ToInt32(Val(row, "CalcOID")));
                    Assert.Equal(esriGeometryType.esriGeometryPolygon, Shape(row).GeometryType);
                    steps.Add(Val(row, "Step") + ":" + Val(row, "Layer"));
                }
                Assert.Equal(new[] { "Scenario:DisolvedGeometry", "Scenario:CuttedGeometry", "Scenario:DiferenceGeometry",
                    "Prioirity:Priority 2", "Element:Main roads", "Prioirity:Priority 1", "Element:Local roads", "Element:Lanes" }, steps);
            }
            finally
            {
                foreach (var dir in made) Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void LinearObjectsAreaCalculatorKeepsSquareMetresWithoutHa()
        {
            using var s = new Sample();
            ConfAreaCalculatorScenario conf = GpToolsUtil.AreaCalculatorConfig.ScenarioByName("RoadAreas");
            var metres = new ConfAreaCalculatorScenario
            {
                ScenarioName = conf.ScenarioName, WorkLayerBrowseName = conf.WorkLayerBrowseName, Priorities = conf.Priorities,
                ScenarioAreaField = conf.ScenarioAreaField, ScenarioAreaDiferenceField = conf.ScenarioAreaDiferenceField, MeasureType = "m2"
            };
            var layer = (IFeatureClass)s.Table("road_areas");
            ISingleFeatureCalc calc = new AreaCalculator.LinearObjectsAreaCalculator();
            Assert.Equal(RezultStatus.OK, calc.Init(new Hashtable { { "layer", layer }, { "configuration", metres } }).Rezult);
            ICalcResult result = calc.Calc(layer.GetFeature(1));
            Assert.Equal(RezultStatus.OK, result.Rezult);
            Assert.Equal(1, result.UpdatedCount);
            AssertAreas(Rows(s, "road_areas")[0], CrossingHa, 10000);
            // the same again changes nothing
            Assert.Equal(0, calc.Calc(layer.GetFeature(1)).UpdatedCount);
        }

        [Fact]
        public void SplitLineByPointSplitsQueriedLinesAwayFromTheirEnds()
        {
            using var s = new Sample();
            // points: near Main Street at x 500150, near its start, near Mill Lane at y 300300, near Field Lane, far away
            Ok("SplitLineByPoint", s.Path_("roads"), "WIDTH IS NOT NULL", s.Path_("split_points"), "#", "10");
            var parts = Rows(s, "roads").GroupBy(r => Convert.ToInt32(Val(r, "ROAD_ID"))).ToDictionary(g => g.Key, g => g.ToList());
            Assert.Equal(new[] { 2, 1, 1, 2, 1 }, Enumerable.Range(1, 5).Select(id => parts[id].Count));
            foreach (var (id, lengths, name, width) in new[] { (1, new[] { 150.0, 250 }, "Main Street", 10.0), (4, new[] { 100.0, 400 }, "Mill Lane", 6.0) })
            {
                Assert.Equal(lengths, parts[id].Select(r => Math.Round(((IPolyline)Shape(r)).Length, 6)).OrderBy(l => l));
                Assert.All(parts[id], r => Assert.Equal((name, width), ((string)Val(r, "NAME"), Num(r, "WIDTH"))));
            }

            // definition queries hide Mill Lane and the point near Main Street: nothing is split
            using var q = new Sample();
            Ok(parameters => { Layer(parameters, 0).DefinitionExpression = "ROAD_ID <> 4"; Layer(parameters, 2).DefinitionExpression = "OBJECTID <> 1"; },
                "SplitLineByPoint", q.Path_("roads"), "WIDTH IS NOT NULL", q.Path_("split_points"), "#", "10");
            Assert.Equal(5, Rows(q, "roads").Count);

            // the same roads and points in WGS 84 degrees, 1 m = 0.00001 degrees: every coordinate rounds to 24 or 57
            using var deg = new Sample();
            foreach (var name in new[] { "roads", "split_points" })
            {
                string xml = File.ReadAllText(deg.Path_(name) + ".xml").Replace("msprop:WKID=\"3059\"", "msprop:WKID=\"4326\"");
                xml = Regex.Replace(xml, @"(\d{6}) (\d{6})", m => FormattableString.Invariant(
                    $"{24 + (int.Parse(m.Groups[1].Value) - 500000) / 1e5} {57 + (int.Parse(m.Groups[2].Value) - 300000) / 1e5}"));
                File.WriteAllText(deg.Path_(name) + ".xml", xml);
            }
            Ok("SplitLineByPoint", deg.Path_("roads"), "WIDTH IS NOT NULL", deg.Path_("split_points"), "#", "0.0001");
            parts = Rows(deg, "roads").GroupBy(r => Convert.ToInt32(Val(r, "ROAD_ID"))).ToDictionary(g => g.Key, g => g.ToList());
            Assert.Equal(new[] { 2, 1, 1, 2, 1 }, Enumerable.Range(1, 5).Select(id => parts[id].Count));
            Assert.Equal(new[] { 0.0015, 0.0025 }, parts[1].Select(r => Math.Round(((IPolyline)Shape(r)).Length, 9)).OrderBy(l => l));
            Assert.Equal(new[] { 0.001, 0.004 }, parts[4].Select(r => Math.Round(((IPolyline)Shape(r)).Length, 9)).OrderBy(l => l));
        }

        [Fact]
        public void PointAngleRotateTakesTheNearestSegmentsAngleOrNull()
        {
            using var s = new Sample();
            Ok("PointAngleRotate", s.Path_("angle_points"), "ANGLE", "OBJECTID > 1", "20", s.Path_("roads"));
            // left out (on Main Street, stays null); 12 m from Main Street but 8 m from North Road; Bend Lane up, then down; far (its 15 cleared)
            var angles = Rows(s, "angle_points").Select(r => Val(r, "ANGLE") == null ? (double?)null : Math.Round(Num(r, "ANGLE"), 3));
            Assert.Equal(new double?[] { null, 90, 45, -26.565, null }, angles);

            // the layer's definition query hides the far point, so its 15 stays
            using var s2 = new Sample();
            var run = Sample.Run(parameters => ((ESRI.ArcGIS.Carto.FeatureLayerClass)new ESRI.ArcGIS.Geoprocessing.GPUtilitiesClass().DecodeLayer(
                ((ESRI.ArcGIS.Geoprocessing.IGPParameter)parameters.get_Element(0)).Value)).DefinitionExpression = "OBJECTID <> 5",
                "PointAngleRotate", s2.Path_("angle_points"), "ANGLE", "OBJECTID > 1", "20", s2.Path_("roads"));
            Assert.True(run.Code == 0, run.Output);
            angles = Rows(s2, "angle_points").Select(r => Val(r, "ANGLE") == null ? (double?)null : Math.Round(Num(r, "ANGLE"), 3));
            Assert.Equal(new double?[] { null, 90, 45, -26.565, 15 }, angles);
        }

        [Fact]
        public void PointsToNaTurnsMakesTurnsBetweenTheRoadsOfEachPoint()
        {
            using var s = new Sample();
            var run = Ok("PointsToNaTurns", s.Path_("turns"), s.Path_("turn_points"), "TO_ID", "FROM_ID", s.Path_("roads"), "ROAD_ID", "50");
            // point 3 names road 99, point 4 is 100 m from Main Street, point 5 has no TO_ID
            Assert.Contains("WARNING: [MSGOUT]\t\tFor record with OID: 3 there is no coresponding Road record", run.Output);
            Assert.Contains("WARNING: [MSGOUT]\t\tError in processing record: 4 - Point to far from Road!", run.Output);
            int roadsClass = ((IObjectClass)s.Table("roads")).ObjectClassID;
            var turns = Rows(s, "turns");
            Assert.Equal(2, turns.Count);
            // Main Street into North Road at their shared end, then back; positions 0..1 along the 400 m roads
            Assert.Equal(new object[] { 1, roadsClass, 0.995, 2, roadsClass, 0.005, "Y" }, Edges(turns[0]));
            Assert.Equal(new object[] { 2, roadsClass, 0.0075, 1, roadsClass, 0.9925, "N" }, Edges(turns[1]));
            Assert.Equal("LINESTRING (500398 300500, 500400 300500, 500400 300502)", NtsBridge.ToWkt(Shape(turns[0])));
            Assert.Equal("LINESTRING (500400 300503, 500400 300500, 500397 300500)", NtsBridge.ToWkt(Shape(turns[1])));

            // the point layer's definition query leaves point 2 out: only the first turn
            using var q = new Sample();
            Ok(parameters => Layer(parameters, 1).DefinitionExpression = "OBJECTID <> 2",
                "PointsToNaTurns", q.Path_("turns"), q.Path_("turn_points"), "TO_ID", "FROM_ID", q.Path_("roads"), "ROAD_ID", "50");
            Assert.Equal(new[] { "LINESTRING (500398 300500, 500400 300500, 500400 300502)" }, Rows(q, "turns").Select(t => NtsBridge.ToWkt(Shape(t))));
        }

        private static object[] Edges(IRow turn)
        {
            return new[] { "EDGE1FID", "EDGE1FCID", "EDGE1POS", "EDGE2FID", "EDGE2FCID", "EDGE2POS", "EDGE1END" }.Select(f => Val(turn, f)).ToArray();
        }

        [Fact]
        public void LineFromPointsJoinsSortedPointsIntoSegmentsAndLines()
        {
            using var s = new Sample();
            // track 1: SEQ 1-3 segment A, 4-6 B (and SEQ 7 left out by the query); track 2: SEQ 1-5 10 m apart, then 6-7 160 m on
            string[] args = { "LineFromPoints", s.Path_("track_points"), "SPEED < 90", "TRACK_ID", "SEGMENT", "SEQ",
                "SPEED Max MAX_SPEED;SPEED Avg AVG_SPEED;SPEED Sum SUM_SPEED;SEQ Min FIRST_SEQ;SEQ # LAST_SEQ", s.Path_("tracks"), "4", "100" };
            var run = Ok(args);
            Assert.Contains("6 Added absent fields", run.Output);
            Func<Sample, IEnumerable<object[]>> lines = t => Rows(t, "tracks").Select(r => new object[] { Val(r, "TRACK_ID"), Val(r, "SEGMENT"), ((IPointCollection)Shape(r)).PointCount,
                ((IPointCollection)Shape(r)).get_Point(0).X - 500000, Val(r, "MAX_SPEED"), Val(r, "AVG_SPEED"), Val(r, "SUM_SPEED"), Val(r, "FIRST_SEQ"), Val(r, "LAST_SEQ") });
            var track2 = new[]
            {
                new object[] { 2, "A", 4, 500.0, 8.0, 6.5, 26.0, 1, 4 },     // four points at most
                new object[] { 2, "A", 2, 530.0, 9.0, 9.0, 9.0, 5, 5 },      // shares SEQ 4's point
                new object[] { 2, "A", 2, 700.0, 11.0, 10.5, 21.0, 6, 7 },   // a new line after the 160 m gap
            };
            Assert.Equal(new[]
            {
                new object[] { 1, "A", 3, 0.0, 30.0, 20.0, 60.0, 1, 3 },
                new object[] { 1, "B", 4, 20.0, 60.0, 50.0, 150.0, 4, 6 },   // shares SEQ 3's point
            }.Concat(track2), lines(s));

            // track 2 selected (OIDs 8-14 hold SEQ 7, 3, 1, 5, 2, 6, 4): the same lines, sorted by SEQ
            using var selected = new Sample();
            args[1] = selected.Path_("track_points");
            args[7] = selected.Path_("tracks");
            Ok(parameters => { foreach (int oid in Enumerable.Range(8, 7)) Layer(parameters, 0).SelectionSet.Add(oid); }, args);
            Assert.Equal(track2, lines(selected));

            // the layer's definition query leaves track 1 out
            using var queried = new Sample();
            args[1] = queried.Path_("track_points");
            args[7] = queried.Path_("tracks");
            Ok(parameters => Layer(parameters, 0).DefinitionExpression = "TRACK_ID = 2", args);
            Assert.Equal(track2, lines(queried));
        }
    }
}
