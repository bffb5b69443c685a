using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using GEOToolkitForArcGIS;
using GEOToolkitForArcGIS.ConfigAndTemplates.SupportClasses;
using GEOToolkitForArcGIS.Geoprocessing;
using Xunit;

namespace GEOToolkit.Tests
{
    /// <summary>
    /// The attribute tools on the sample data: parcels P-001..P-006 (OID 1..6), zones R, C, I (OID 1..3),
    /// owners by PARCEL_ID, permits with two invalid rows, parcels_archive holding P-001.
    /// </summary>
    public class AttributeToolsTests
    {
        /// <summary>A field's values in OID order.</summary>
        private static object[] Values(Sample s, string table, string field)
        {
            ITable t = s.Table(table);
            int i = t.FindField(field);
            var values = new List<object>();
            ICursor cursor = t.Search(null, false);
            for (IRow row = cursor.NextRow(); row != null; row = cursor.NextRow())
                values.Add(row.get_Value(i) is DBNull ? null : row.get_Value(i));
            return values.ToArray();
        }

        /// <summary>
        /// Runs a tool the runner's way (values from text, altered, validated), but first selects OIDs
        /// in the layer or table of parameter selectIn; returns the messages.
        /// </summary>
        private static string RunSelected(int selectIn, int[] oids, params string[] args)
        {
            var run = Sample.Run(parameters =>
            {
                IGPValue value = ((IGPParameter)parameters.get_Element(selectIn)).Value;
                var utilities = new GPUtilitiesClass();
                ISelectionSet selection = value.DataType.Name == "GPTableView"
                    ? ((ITableSelection)utilities.DecodeStandaloneTable(value)).SelectionSet
                    : ((IFeatureSelection)utilities.DecodeLayer(value)).SelectionSet;
                foreach (int oid in oids) selection.Add(oid);
            }, args);
            Assert.True(run.Code == 0, run.Output);
            return run.Output;
        }

        /// <summary>
        /// Runs a tool the runner's way, but first gives the layer or table of each parameter its definition
        /// query, as a user would in a map; returns the messages.
        /// </summary>
        private static string RunDefined((int Param, string Query)[] definitions, params string[] args)
        {
            var run = Sample.Run(parameters =>
            {
                var utilities = new GPUtilitiesClass();
                foreach (var definition in definitions)
                {
                    IGPValue value = ((IGPParameter)parameters.get_Element(definition.Param)).Value;
                    if (value.DataType.Name == "GPTableView")
                        ((StandaloneTableClass)utilities.DecodeStandaloneTable(value)).DefinitionExpression = definition.Query;
                    else
                        ((FeatureLayerClass)utilities.DecodeLayer(value)).DefinitionExpression = definition.Query;
                }
            }, args);
            Assert.True(run.Code == 0, run.Output);
            return run.Output;
        }

        /// <summary>Runs the tool twice (the second run must save nothing), then checks.</summary>
        private static void RunTwice(Action check, params string[] args)
        {
            var first = Sample.Run(args);
            Assert.True(first.Code == 0, first.Output);
            var again = Sample.Run(args);
            Assert.Equal(0, again.Code);
            Assert.Contains("saved 0 records", again.Output);
            check();
        }

        [Fact]
        public void AddSpatRelatedDataTakesTheMostOverlappingZoneOrNull()
        {
            using var s = new Sample();
            // P-002 lies 30% in R and 70% in C; P-004 only 20% in I; P-005 and P-006 in no zone
            RunTwice(() => Assert.Equal(new object[] { "R", "C", "C", null, null, null }, Values(s, "parcels", "ZONE_CODE")),
                "AddSpatRelatedData", s.Path_("parcels"), "ZONE_CODE", "#", s.Path_("zones"), "ZONE_CODE", "50");
            // the layer's definition query hides P-001, so its X stays
            using var s2 = new Sample();
            RunDefined(new[] { (0, "PARCEL_ID <> 'P-001'") }, "AddSpatRelatedData", s2.Path_("parcels"), "ZONE_CODE", "#", s2.Path_("zones"), "ZONE_CODE", "50");
            Assert.Equal(new object[] { "X", "C", "C", null, null, null }, Values(s2, "parcels", "ZONE_CODE"));
        }

        [Fact]
        public void AddSpatRelatedDataUsesTheSelectionAndTheSecondPair()
        {
            using var s = new Sample();
            string output = RunSelected(0, new[] { 3, 5 }, "AddSpatRelatedData", s.Path_("parcels"), "ZONE_CODE",
                "OBJECTID = 1", s.Path_("zones"), "ZONE_CODE", "50", "true", "ZONE_NAME", "NAME");
            Assert.Contains("Selection will be used", output);
            Assert.Equal(new object[] { "X", null, "C", null, null, null }, Values(s, "parcels", "ZONE_CODE"));
            Assert.Equal(new object[] { null, null, "Commercial", null, null, null }, Values(s, "parcels", "ZONE_NAME"));
            // an empty second field ends in the tool's own error
            var empty = Sample.Run("AddSpatRelatedData", s.Path_("parcels"), "ZONE_CODE", "#", s.Path_("zones"), "ZONE_CODE", "50", "true", "#", "NAME");
            Assert.Equal(1, empty.Code);
            Assert.Contains("ERROR: Cannot find Calculate field #2 in Calculate Layer", empty.Output);
            // a pair null on both sides (ZONE_NAME and SUM_HA of R and C) still lets the other pair be copied
            RunTwice(() => Assert.Equal(new object[] { "R", "C", "C", null, null, null }, Values(s, "parcels", "ZONE_CODE")),
                "AddSpatRelatedData", s.Path_("parcels"), "ZONE_NAME", "#", s.Path_("zones"), "SUM_HA", "50", "true", "ZONE_CODE", "ZONE_CODE");
            RunTwice(() => Assert.Equal(new object[] { "R", "C", "C", null, null, null }, Values(s, "parcels", "REV_ZONE")),
                "AddSpatRelatedData", s.Path_("parcels"), "REV_ZONE", "#", s.Path_("zones"), "ZONE_CODE", "50", "true", "ZONE_NAME", "SUM_HA");
        }

        [Fact]
        public void AddSpatRelDataReverseGivesEachQueriedZoneToTheParcelsItOverlaps()
        {
            using var s = new Sample();
            RunTwice(() => Assert.Equal(new object[] { null, "C", "C", "I", "R", null }, Values(s, "parcels", "REV_ZONE")),
                "AddSpatRelDataReverseClass", s.Path_("parcels"), "REV_ZONE", "#", s.Path_("zones"), "ZONE_CODE", "ZONE_CODE <> 'R'");
            // definition queries hide P-003 and zone I, so only C is given, and only to P-002
            using var s2 = new Sample();
            RunDefined(new[] { (0, "PARCEL_ID <> 'P-003'"), (3, "ZONE_CODE <> 'I'") },
                "AddSpatRelDataReverseClass", s2.Path_("parcels"), "REV_ZONE", "#", s2.Path_("zones"), "ZONE_CODE", "ZONE_CODE <> 'R'");
            Assert.Equal(new object[] { null, "C", null, null, "R", null }, Values(s2, "parcels", "REV_ZONE"));
        }

        [Fact]
        public void AddSpatRelDataReverseUsesTheSourceSelectionAndTheSecondPair()
        {
            using var s = new Sample();
            RunSelected(3, new[] { 1 }, "AddSpatRelDataReverseClass", s.Path_("parcels"), "REV_ZONE", "#", s.Path_("zones"),
                "ZONE_CODE", "ZONE_CODE = 'I'", "0", "true", "ZONE_NAME", "NAME");
            // zone R (selected, its query ignored) overlaps P-001 and P-002
            Assert.Equal(new object[] { "R", "R", null, null, "R", null }, Values(s, "parcels", "REV_ZONE"));
            Assert.Equal(new object[] { "Residential", "Residential", null, null, "Residential", null }, Values(s, "parcels", "ZONE_NAME"));
            // a pair null on both sides (OWNER_TYPE of P-002, P-003 and SUM_HA of C) still lets the other pair be copied
            RunTwice(() => Assert.Equal(new object[] { "R", "C", "C", null, "R", null }, Values(s, "parcels", "REV_ZONE")),
                "AddSpatRelDataReverseClass", s.Path_("parcels"), "OWNER_TYPE", "#", s.Path_("zones"), "SUM_HA", "ZONE_CODE = 'C'", "0", "true", "REV_ZONE", "ZONE_CODE");
            RunTwice(() => Assert.Equal(new object[] { "Residential", "Commercial", "Commercial", null, "Residential", null }, Values(s, "parcels", "ZONE_NAME")),
                "AddSpatRelDataReverseClass", s.Path_("parcels"), "ZONE_NAME", "#", s.Path_("zones"), "NAME", "ZONE_CODE = 'C'", "0", "true", "OWNER_TYPE", "SUM_HA");
        }

        [Fact]
        public void AddAtribRelDataTakesTheRelatedRowOrClears()
        {
            using var s = new Sample();
            RunTwice(() => Assert.Equal(new object[] { "J. Berzins", "Riga City", "Ozols Ltd", null, "A. Kalnina", null }, Values(s, "parcels", "OWNER_NAME")),
                "AddAtribRelDataClass", s.Path_("parcels"), "PARCEL_ID", "OWNER_NAME", "#", s.Path_("owners"), "PARCEL_ID", "OWNER");
            // a numeric source join field makes every lookup fail: a warning each, and no value is cleared
            var failed = Sample.Run("AddAtribRelDataClass", s.Path_("parcels"), "PARCEL_ID", "OWNER_NAME", "#", s.Path_("owners"), "OBJECTID", "OWNER");
            Assert.True(failed.Code == 0, failed.Output);
            Assert.Contains("WARNING: Problem vith record 1 processing", failed.Output);
            Assert.Equal(new object[] { "J. Berzins", "Riga City", "Ozols Ltd", null, "A. Kalnina", null }, Values(s, "parcels", "OWNER_NAME"));
            // the layer's definition query hides P-004, so its old owner is not cleared
            using var s2 = new Sample();
            RunDefined(new[] { (0, "PARCEL_ID <> 'P-004'") }, "AddAtribRelDataClass", s2.Path_("parcels"), "PARCEL_ID", "OWNER_NAME", "#", s2.Path_("owners"), "PARCEL_ID", "OWNER");
            Assert.Equal(new object[] { "J. Berzins", "Riga City", "Ozols Ltd", "Old owner", "A. Kalnina", null }, Values(s2, "parcels", "OWNER_NAME"));
        }

        [Fact]
        public void AddAtribRelDataUsesTheSelectionAndTheSecondPair()
        {
            using var s = new Sample();
            // an empty second field ends in the tool's own error before P-004 (no owner row) is cleared
            var empty = Sample.Run("AddAtribRelDataClass", s.Path_("parcels"), "PARCEL_ID", "OWNER_NAME", "OBJECTID = 4",
                s.Path_("owners"), "PARCEL_ID", "OWNER", "true", "OWNER_TYPE", "#");
            Assert.Equal(1, empty.Code);
            Assert.Contains("ERROR: Cannot find Source field #2 in Source Table", empty.Output);
            Assert.Equal("Old owner", Values(s, "parcels", "OWNER_NAME")[3]);
            RunSelected(0, new[] { 2, 4 }, "AddAtribRelDataClass", s.Path_("parcels"), "PARCEL_ID", "OWNER_NAME", "OBJECTID = 1",
                s.Path_("owners"), "PARCEL_ID", "OWNER", "true", "OWNER_TYPE", "OWNER_TYPE");
            Assert.Equal(new object[] { null, "Riga City", null, null, null, null }, Values(s, "parcels", "OWNER_NAME"));
            Assert.Equal(new object[] { null, "Municipality", null, null, null, null }, Values(s, "parcels", "OWNER_TYPE"));
            // P-003's permit has no PERMIT_NO: a pair null on both sides still lets the other pair be copied
            RunTwice(() => Assert.Equal(new object[] { "P-001", "P-002", "P-003", "P-004", null, null }, Values(s, "parcels", "OWNER_NAME")),
                "AddAtribRelDataClass", s.Path_("parcels"), "PARCEL_ID", "OWNER_TYPE", "#", s.Path_("permits"), "PARCEL_ID", "PERMIT_NO", "true", "OWNER_NAME", "PARCEL_ID");
            RunTwice(() => Assert.Equal(new object[] { "P-001", "P-002", "P-003", "P-004", null, null }, Values(s, "parcels", "ZONE_NAME")),
                "AddAtribRelDataClass", s.Path_("parcels"), "PARCEL_ID", "ZONE_NAME", "#", s.Path_("permits"), "PARCEL_ID", "PARCEL_ID", "true", "REV_ZONE", "PERMIT_NO");
        }

        [Fact]
        public void AddNearestRelDataTakesTheNearestZoneInReach()
        {
            using var s = new Sample();
            // P-005 is 50 m from zone I, P-006 far from all (its old C is cleared); P-002 and P-004 touch two zones each
            RunTwice(() =>
                {
                    object[] near = Values(s, "parcels", "NEAR_ZONE");
                    Assert.Equal(new object[] { "R", "C", "I", null }, new[] { near[0], near[2], near[4], near[5] });
                },
                "AddNearestRelDataClass", s.Path_("parcels"), "NEAR_ZONE", "#", s.Path_("zones"), "ZONE_CODE", "100");
            // out of reach (40 m) both fields are cleared; in reach (100 m) both are set; only the selected P-005
            RunSelected(0, new[] { 5 }, "AddNearestRelDataClass", s.Path_("parcels"), "NEAR_ZONE", "#", s.Path_("zones"),
                "ZONE_CODE", "40", "true", "ZONE_NAME", "NAME");
            Assert.Equal(new object[] { null, null, null, null, null, null }, Values(s, "parcels", "ZONE_NAME"));
            RunSelected(0, new[] { 5 }, "AddNearestRelDataClass", s.Path_("parcels"), "NEAR_ZONE", "#", s.Path_("zones"),
                "ZONE_CODE", "100", "true", "ZONE_NAME", "NAME");
            Assert.Equal(new object[] { null, null, null, null, "Industrial", null }, Values(s, "parcels", "ZONE_NAME"));
            // P-001: ZONE_NAME and SUM_HA of R both null, the second pair is still copied
            Assert.True(Sample.Run("AddNearestRelDataClass", s.Path_("parcels"), "ZONE_NAME", "OBJECTID = 1", s.Path_("zones"),
                "SUM_HA", "100", "true", "REV_ZONE", "ZONE_CODE").Code == 0);
            Assert.Equal("R", Values(s, "parcels", "REV_ZONE")[0]);
            // definition queries hide P-006 (its C stays) and zone I (P-005 has no zone in reach)
            using var s2 = new Sample();
            RunDefined(new[] { (0, "PARCEL_ID <> 'P-006'"), (3, "ZONE_CODE <> 'I'") },
                "AddNearestRelDataClass", s2.Path_("parcels"), "NEAR_ZONE", "#", s2.Path_("zones"), "ZONE_CODE", "100");
            object[] defined = Values(s2, "parcels", "NEAR_ZONE");
            Assert.Equal(new object[] { "R", "C", "C", null, "C" }, new[] { defined[0], defined[2], defined[3], defined[4], defined[5] });
        }

        [Fact]
        public void AppenderHelperAppendsNewParcelsOnceAndStopsOverMaxReccount()
        {
            using var s = new Sample();
            var run = Sample.Run("AppenderHelper", s.Path_("parcels"));
            Assert.True(run.Code == 0, run.Output);
            Assert.Contains("WARNING: \t target features already have feature with id P-001", run.Output);
            Assert.Equal(new object[] { "P-001", "P-002", "P-003", "P-004", "P-005", "P-006" }, Values(s, "parcels_archive", "PARCEL_ID"));
            Assert.Equal(new object[] { "Birch Farm", "Mill Plot", "Market Square", "Old Depot", "River Meadow", "Forest Edge" },
                Values(s, "parcels_archive", "NAME"));
            Assert.Equal(Values(s, "parcels", "SHAPE").Select(g => NtsBridge.ToWkt((IGeometry)g)),
                Values(s, "parcels_archive", "SHAPE").Select(g => NtsBridge.ToWkt((IGeometry)g)));
            Assert.Contains("saved 0 records", Sample.Run("AppenderHelper", s.Path_("parcels")).Output);
            // the zones scenario allows two features; zones has three
            var over = Sample.Run("AppenderHelper", s.Path_("zones"));
            Assert.Equal(1, over.Code);
            Assert.Contains("ERROR: To many features selected. Select maximums of 2 feature!", over.Output);
            Assert.Equal(6, Values(s, "parcels_archive", "NAME").Length);
            // a duplicate ID field of type date is refused, and its run leaves no edit session open for the next
            s.Table("parcels_archive").AddField(new FieldClass { Name = "ARCHIVED", Type = esriFieldType.esriFieldTypeDate });
            var shipped = GpToolsUtil.AppenderHelperConfig.AppenderScenarios;
            GpToolsUtil.AppenderHelperConfig.AppenderScenarios = new[] { new ConfAppenderHelperScenario { ScenarioName = "ByDate", ScenarioAlias = "ByDate",
                SourceLayerBrowseName = "parcels", RezultLayerBrowseName = "parcels_archive", CheckDublicates = true,
                DublicateFieldPairs = new ConfFieldPairs("PARCEL_ID", "ARCHIVED"), FieldPairs = new[] { new ConfFieldPairs("NAME", "NAME") } } };
            try
            {
                var date = Sample.Run("AppenderHelper", s.Path_("parcels"));
                Assert.Equal(1, date.Code);
                Assert.Contains("ERROR: Unsuported dublicate field type", date.Output);
            }
            finally
            {
                GpToolsUtil.AppenderHelperConfig.AppenderScenarios = shipped;
            }
            // a selection of two zones is within the limit
            RunSelected(0, new[] { 1, 3 }, "AppenderHelper", s.Path_("zones"));
            Assert.Equal(new object[] { "Residential", "Industrial" }, Values(s, "parcels_archive", "NAME").Skip(6));
            Assert.Contains("<NAME>Industrial</NAME>", System.IO.File.ReadAllText(s.Path_("parcels_archive") + ".xml"));
            // a layer without a scenario
            Assert.Contains("ERROR: No Configuration found for this Layer", Sample.Run("AppenderHelper", s.Path_("parcels_archive")).Output);
        }

        [Fact]
        public void GeoSummarizeSumsTheOverlappingParcels()
        {
            using var s = new Sample();
            // R: P-001 + P-002 (23% of R); C: P-002 + P-003; I: P-004 covers only 9%
            RunTwice(() => Assert.Equal(new object[] { 2.0, 2.5, null }, Values(s, "zones", "SUM_HA")),
                "GeoSummarize", s.Path_("zones"), "SUM_HA", "#", s.Path_("parcels"), "AREA_HA", "20");
            // only the selected C, where P-002 (41%) now falls under 50%
            RunSelected(0, new[] { 2 }, "GeoSummarize", s.Path_("zones"), "SUM_HA", "OBJECTID = 1", s.Path_("parcels"), "AREA_HA", "50");
            Assert.Equal(new object[] { 2.0, 1.5, null }, Values(s, "zones", "SUM_HA"));
            // definition queries on the layers: C is hidden and keeps 1.5; P-001 is hidden, so R sums only P-002
            var run = Sample.Run(parameters =>
            {
                var utilities = new GPUtilitiesClass();
                ((FeatureLayerClass)utilities.DecodeLayer(((IGPParameter)parameters.get_Element(0)).Value)).DefinitionExpression = "ZONE_CODE <> 'C'";
                ((FeatureLayerClass)utilities.DecodeLayer(((IGPParameter)parameters.get_Element(3)).Value)).DefinitionExpression = "PARCEL_ID <> 'P-001'";
            }, "GeoSummarize", s.Path_("zones"), "SUM_HA", "#", s.Path_("parcels"), "AREA_HA", "20");
            Assert.True(run.Code == 0, run.Output);
            Assert.Equal(new object[] { 1.0, 1.5, null }, Values(s, "zones", "SUM_HA"));
        }

        [Fact]
        public void ValidateTableWarnsOfInvalidRowsAndChangesNothing()
        {
            using var s = new Sample();
            string before = System.IO.File.ReadAllText(s.Path_("permits") + ".xml");
            var run = Sample.Run("ValidateTable", s.Path_("permits"));
            Assert.Equal(0, run.Code);
            Assert.Equal(new[]
            {
                "WARNING: \t\t... row is invalid - OID: [2] - error: The value [9] of field [STATUS] is not in the coded value domain [PermitStatus].",
                "WARNING: \t\t... row is invalid - OID: [3] - error: Field [PERMIT_NO] does not allow a null value."
            }, run.Output.Split('\n').Select(line => line.TrimEnd('\r')).Where(line => line.StartsWith("WARNING")));
            Assert.Equal(before, System.IO.File.ReadAllText(s.Path_("permits") + ".xml"));
            Assert.DoesNotContain("OID: [2]", Sample.Run("ValidateTable", s.Path_("permits"), "OBJECTID <> 2").Output);
            string selected = RunSelected(0, new[] { 1, 3 }, "ValidateTable", s.Path_("permits"), "OBJECTID = 2");
            Assert.Contains("OID: [3]", selected);
            Assert.DoesNotContain("OID: [2]", selected);
            // the table view's definition query hides OID 2
            string defined = RunDefined(new[] { (0, "OBJECTID <> 2") }, "ValidateTable", s.Path_("permits"));
            Assert.Contains("OID: [3]", defined);
            Assert.DoesNotContain("OID: [2]", defined);
        }
    }
}
