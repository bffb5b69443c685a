/*
 * Checks the geodatabase helpers against a workspace that each test creates in its own temporary
 * folder and deletes afterwards. The tests cover opening workspaces, edit sessions, field updates
 * and comparisons, row lookups, domains and subtypes, copying fields between tables, enumerating
 * parameters, spatial searches, sorting and splitting. Rows are built and stored through
 * name/value pairs. Results are read back either from the live table or from the table's XML file,
 * so a test can tell rows saved to disk from rows that are only held in an open session. Point,
 * square and line builders, the X0/Y0 offsets and the last CreateTable argument come from the
 * statically imported geometry tests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using GEOToolkitHelperTools;
using GEOToolkitHelperTools.GeometryHelpers;
using GEOToolkitHelperTools.GeoprocessingHelpers;
using GEOToolkitHelperTools.OtherHelpers;
using Xunit;
using static GEOToolkit.Tests.GeometryHelpersTests;

namespace GEOToolkit.Tests
{
    /// <summary>The 003 helpers on a small workspace each test writes to a temporary folder.</summary>
    public class GeodatabaseHelpersTests
    {
        /// <summary>
        /// Short aliases keep field definitions on one line; NoShape is passed as the geometry type
        /// of tables that hold no shapes.
        /// </summary>
        private const esriFieldType Str = esriFieldType.esriFieldTypeString, Int = esriFieldType.esriFieldTypeInteger, Dbl = esriFieldType.esriFieldTypeDouble;
        private const esriGeometryType NoShape = esriGeometryType.esriGeometryNull;

        /// <summary>
        /// The folder name carries a GUID without dashes, so each test writes to a folder of its
        /// own; the workspace lives in a t.gdb subfolder of it.
        /// </summary>
        private sealed class TempGdb : IDisposable
        {
            public readonly string Folder = Path.Combine(Path.GetTempPath(), "geotk-" + Guid.NewGuid().ToString("N"));
            public readonly IWorkspace Ws;

            public TempGdb() { Ws = FileStore.CreateWorkspace(Path.Combine(Folder, "t.gdb")); }

            /// <summary>
            /// A table's rows are kept in name.xml inside the workspace folder; StoredRows reads
            /// this file and the domain test rewrites it.
            /// </summary>
            public string FileOf(string name) { return Path.Combine(Ws.PathName, name + ".xml"); }

            /// <summary>
            /// The fields are added in the order given, after whatever the store adds itself.
            /// Callers cast the result to IFeatureClass when they pass a point, line, polygon or
            /// multipoint type.
            /// </summary>
            public ITable Table(string name, esriGeometryType type, params IField[] fields)
            {
                var all = new FieldsClass();
                foreach (var f in fields) all.AddField(f);
                return FileStore.CreateTable(Ws, name, all, type, Lks);
            }

            /// <summary>Rows as they are in the stored file.</summary>
            public int StoredRows(string name)
            {
                // This counts only what has reached the file, not edits held in an open session;
                // the edit-session test expects 0 before stopping and 5 after.
                var data = new DataTable();
                data.ReadXml(FileOf(name));
                return data.Rows.Count;
            }

            public void Dispose()
            {
                // An IOException while deleting is swallowed so cleanup cannot fail a test; the
                // folder may then be left behind.
                try { Directory.Delete(Folder, true); } catch (IOException) { }
            }
        }

        /// <summary>
        /// Length applies only to strings (default 10); other types get 0. Fields are nullable
        /// unless told otherwise, e.g. F("REQ", Str, 5, false) is a required five-character text
        /// field.
        /// </summary>
        private static IField F(string name, esriFieldType type = Str, int length = 10, bool nullable = true, IDomain domain = null)
        {
            return new FieldClass { Name = name, Type = type, Length = type == Str ? length : 0, IsNullable = nullable, Domain = domain };
        }

        /// <summary>
        /// nameValues alternates field name and value, so it needs an even count: Put(row, "KEY",
        /// "A", "NUM", 2) sets two fields. Store runs once, after all values are set.
        /// </summary>
        private static T Put<T>(T row, params object[] nameValues) where T : IRow
        {
            for (int i = 0; i < nameValues.Length; i += 2) row.set_Value(row.Fields.FindField((string)nameValues[i]), nameValues[i + 1]);
            row.Store();
            return row;
        }

        /// <summary>
        /// The shape is set before Put, so the single Store saves the geometry and the attributes
        /// together.
        /// </summary>
        private static IFeature Add(IFeatureClass fc, IGeometry shape, params object[] nameValues)
        {
            var f = fc.CreateFeature();
            f.Shape = shape;
            return Put(f, nameValues);
        }

        private static object Val(IRow row, string field) { return row.get_Value(row.Fields.FindField(field)); }

        /// <summary>
        /// This is lazy: the cursor is read only as the sequence is enumerated, and reading stops
        /// at the first null row.
        /// </summary>
        private static IEnumerable<IRow> Rows(ICursor cursor)
        {
            for (var r = cursor.NextRow(); r != null; r = cursor.NextRow()) yield return r;
        }

        private static IEnumerable<IFeature> All(IFeatureClass fc) { return Rows((ICursor)fc.Search(null, false)).Cast<IFeature>(); }

        /// <summary>
        /// Gives the newest message; it needs at least one message, as after GetRelData's duplicate
        /// warning.
        /// </summary>
        private static string LastText(IGPMessages m) { return m.GetMessage(m.Count - 1).Description; }

        [Fact]
        public void OpenWorkspaceFormPath_opens_gdb_mdb_and_sde_and_refuses_another_ending()
        {
            using (var gdb = new TempGdb())
            {
                gdb.Table("owners", NoShape, F("KEY"));
                var ws = OtherTools.OpenWorkspaceFormPath(gdb.Ws.PathName);
                // The opener must return the very workspace object already made for this path, not
                // a second one.
                Assert.Same(gdb.Ws, ws);
                Assert.NotNull(ws.OpenTable("owners"));
                // For .mdb and .sde, a folder with that ending only has to exist; the returned
                // workspace reports the full path.
                foreach (var other in new[] { "b.mdb", "c.sde" })
                {
                    var path = Path.Combine(gdb.Folder, other);
                    Directory.CreateDirectory(path);
                    Assert.Equal(Path.GetFullPath(path), ((IWorkspace)OtherTools.OpenWorkspaceFormPath(path)).PathName);
                }
                // Any other ending, such as .shp, must throw FileLoadException.
                Assert.Throws<FileLoadException>(() => OtherTools.OpenWorkspaceFormPath(Path.Combine(gdb.Folder, "d.shp")));
            }
        }

        [Fact]
        public void GpSupportTools_edit_session_saves_on_stop_and_leaves_an_open_session_open()
        {
            using (var gdb = new TempGdb())
            {
                var fc = (IFeatureClass)gdb.Table("pts", esriGeometryType.esriGeometryPoint, F("N", Int));
                var wsEdit = (IWorkspaceEdit)gdb.Ws;
                IGPMessages m = new GPMessagesClass();
                // RecStep 2 sets how often the restart call reports progress; the messages collect
                // in m.
                var info = new GpEditInfo { Message = m, RecStep = 2 };
                GpSupportTools.GpEditStartEditing(ref wsEdit, ref fc, ref info);
                // Five features are added, with a restart after each, all inside the session that
                // the helper opened.
                for (int i = 0; i < 5; i++)
                {
                    Add(fc, Pt(i, 0), "N", i);
                    GpSupportTools.GpEditRestartEditing(ref wsEdit, ref info);
                }
                // Nothing is on disk yet, so the restarts did not save the rows to the file.
                Assert.Equal(0, gdb.StoredRows("pts"));
                GpSupportTools.GpEditStopEditing(ref wsEdit, ref info);
                Assert.False(wsEdit.IsBeingEdited());
                Assert.Equal(5, gdb.StoredRows("pts"));
                // Among the messages, one must count 4 processed records after the five adds; no
                // message for 5 is checked.
                Assert.Contains(Enumerable.Range(0, m.Count), i => m.GetMessage(i).Description.Contains("processed 4 records"));

                // A session the caller opened stays open; discarding it loses the rows added in it.
                wsEdit.StartEditing(false);
                info = new GpEditInfo { Message = m, RecStep = 2 };
                GpSupportTools.GpEditStartEditing(ref wsEdit, ref fc, ref info);
                // IsEdited is expected to be true when the caller had already opened a session
                // before the helper started.
                Assert.True(info.IsEdited);
                Add(fc, Pt(9, 9), "N", 9);
                GpSupportTools.GpEditRestartEditing(ref wsEdit, ref info);
                GpSupportTools.GpEditStopEditing(ref wsEdit, ref info);
                // Stopping through the helper must leave the caller's session open.
                Assert.True(wsEdit.IsBeingEdited());
                wsEdit.StopEditing(false);
                // Discarding the session drops the ninth feature: both the live count and the file
                // stay at the five rows saved earlier.
                Assert.Equal(5, fc.FeatureCount(null));
                Assert.Equal(5, gdb.StoredRows("pts"));
            }
        }

        [Fact]
        public void Updatefield_and_UpdatefieldFunc_follow_the_field_rules()
        {
            using (var gdb = new TempGdb())
            {
                var t = gdb.Table("t", NoShape, F("REQ", Str, 5, false), F("OPT", Str, 5));
                int req = t.FindField("REQ"), opt = t.FindField("OPT");
                IRow row = Put(t.CreateRow(), "REQ", "abc", "OPT", "x");
                IGPMessages m = new GPMessagesClass();

                // Null on the required field keeps "abc" and adds a warning as the first message
                // instead of failing.
                GpComonTool.Updatefield(ref row, req, DBNull.Value, ref m);
                Assert.Equal("abc", row.get_Value(req));
                Assert.True(m.GetMessage(0).IsWarning());
                GpComonTool.Updatefield(ref row, opt, DBNull.Value, ref m);
                Assert.IsType<DBNull>(row.get_Value(opt));

                // A text longer than the field is cut to its length ("abcdefgh" becomes "abcde"),
                // and true means the value changed.
                Assert.True(GpComonTool.UpdatefieldFunc(row, req, "abcdefgh"));
                Assert.Equal("abcde", row.get_Value(req));
                // Writing the value the field already holds reports false.
                Assert.False(GpComonTool.UpdatefieldFunc(row, req, "abcde"));
                Assert.True(GpComonTool.UpdatefieldFunc(row, opt, "y"));

                IRow copy = t.CreateRow();
                // This overload copies field req of row into field req of copy.
                GpComonTool.Updatefield(ref row, ref copy, req, req, ref m);
                Assert.Equal("abcde", copy.get_Value(req));

                // Values of different types still compare equal ("1" and 1), as do two DBNulls;
                // DBNull against a value does not.
                Assert.True(GpComonTool.FieldsEqual(1, "1"));
                Assert.True(GpComonTool.FieldsEqual(DBNull.Value, DBNull.Value));
                Assert.False(GpComonTool.FieldsEqual(DBNull.Value, 1));
                Assert.False(GpComonTool.FieldsEqual("a", "b"));
            }
        }

        [Fact]
        public void GetRelData_and_GetOneObject_find_rows_by_value()
        {
            using (var gdb = new TempGdb())
            {
                var t = gdb.Table("owners", NoShape, F("KEY"), F("NUM", Int));
                // A key that holds a quote must still be found.
                Put(t.CreateRow(), "KEY", "O'Brien", "NUM", 1);
                Put(t.CreateRow(), "KEY", "A", "NUM", 2);
                Put(t.CreateRow(), "KEY", "A", "NUM", 3);
                IGPMessages m = new GPMessagesClass();

                Assert.Equal(1, Val(GpComonTool.GetRelData(t, t.FindField("KEY"), "O'Brien", m), "NUM"));
                Assert.Equal(0, m.Count);
                // Two rows have key A: the first one (NUM 2) is returned, and a warning naming the
                // duplicate is added.
                Assert.Equal(2, Val(GpComonTool.GetRelData(t, t.FindField("KEY"), "A", m), "NUM"));
                Assert.Contains("more than one instance of A", LastText(m));
                Assert.Equal("A", Val(GpComonTool.GetRelData(t, t.FindField("NUM"), 3), "KEY"));
                // A null numeric search value finds no row, not even one whose join value is null.
                Put(t.CreateRow(), "KEY", "B");
                // The row B added above has a null NUM; searching for null must still give no row.
                Assert.Null(GpComonTool.GetRelData(t, t.FindField("NUM"), DBNull.Value));

                // The where clause is used as given; after row B, only the row with NUM 3 has NUM
                // > 2.
                Assert.Equal(3, Val(GpComonTool.GetOneObject(t, "NUM > 2"), "NUM"));
                Assert.Null(GpComonTool.GetOneObject(t, "KEY = 'none'"));
            }
        }

        [Fact]
        public void DecodeDomain_and_Validate_use_the_field_and_subtype_domains()
        {
            using (var gdb = new TempGdb())
            {
                var codes = new CodedValueDomainClass { Name = "Codes", FieldType = Int };
                codes.AddCode(1, "One");
                codes.AddCode(2, "Two");
                var t = gdb.Table("dom", NoShape, F("KIND", Int), F("CODE", Int, domain: codes), F("REQ", Str, 5, false));
                int code = t.FindField("CODE");
                // Code 2 decodes to its name; code 7 is not in the domain, so its number comes
                // back as text.
                Assert.Equal("Two", GpComonTool.DecodeDomain((IObject)Put(t.CreateRow(), "CODE", 2), code));
                Assert.Equal("7", GpComonTool.DecodeDomain((IObject)Put(t.CreateRow(), "CODE", 7), code));

                // Subtypes, with a domain of its own for subtype 2, written in the store's layout.
                var data = new DataTable();
                data.ReadXml(gdb.FileOf("dom"));
                data.ExtendedProperties["SubtypeField"] = "KIND";
                data.ExtendedProperties["Subtypes"] = "1=Main|2=Service";
                data.Columns["CODE"].ExtendedProperties["Domain@2"] = "1=Uno|2=Dos";
                data.WriteXml(gdb.FileOf("dom"), XmlWriteMode.WriteSchema);
                t = (ITable)FileStore.OpenDataset(Path.Combine(gdb.Ws.PathName, "dom"));

                // Subtype 2 has a domain of its own, so 2 decodes as Dos; subtype 1 falls back to
                // the field's domain.
                Assert.Equal("Dos", GpComonTool.DecodeDomain((IObject)Put(t.CreateRow(), "KIND", 2, "CODE", 2), code));
                Assert.Equal("Two", GpComonTool.DecodeDomain((IObject)Put(t.CreateRow(), "KIND", 1, "CODE", 2), code));
                // No subtype value: the field's own domain decodes.
                Assert.Equal("Two", GpComonTool.DecodeDomain((IObject)Put(t.CreateRow(), "CODE", 2), code));

                string error;
                // Under subtype 2, code 1 is valid against the subtype's domain and code 7 is not.
                // A missing REQ fails under either subtype, and the error names the field.
                Assert.True(((IValidate)Put(t.CreateRow(), "KIND", 2, "CODE", 1, "REQ", "x")).Validate(out error));
                Assert.False(((IValidate)Put(t.CreateRow(), "KIND", 2, "CODE", 7, "REQ", "x")).Validate(out error));
                Assert.Contains("CODE", error);
                Assert.False(((IValidate)Put(t.CreateRow(), "KIND", 1, "CODE", 1)).Validate(out error));
                Assert.Contains("REQ", error);
                // A row with no subtype value makes Validate throw instead of returning false.
                var e = Assert.Throws<COMException>(() => ((IValidate)Put(t.CreateRow(), "CODE", 1, "REQ", "x")).Validate(out error));
                Assert.Contains("The value of the subtype code is NULL.", e.Message);
            }
        }

        [Fact]
        public void FieldCopyer_and_FieldHelper_move_values_between_tables()
        {
            using (var gdb = new TempGdb())
            {
                ITable src = gdb.Table("src", NoShape, F("NAME"), F("AREA", Dbl), F("EXTRA", Int));
                ITable dst = gdb.Table("dst", NoShape, F("NAME"), F("AREA", Dbl), F("OTHER"));
                IRow from = Put(src.CreateRow(), "NAME", "Lot", "AREA", 2.5, "EXTRA", 42);
                IRow to = dst.CreateRow();
                IGPMessages m = new GPMessagesClass();

                // Only the pairs added by hand are copied: EXTRA's 42 lands in the text field
                // OTHER as "42", and NAME stays null.
                var pair = new FieldCopyer(ref src, ref dst);
                pair.AddOnePair("EXTRA", "OTHER");
                Assert.True(pair.CopyFields(from, ref to, ref m).Sucess);
                Assert.Equal("42", Val(to, "OTHER"));
                Assert.IsType<DBNull>(Val(to, "NAME"));

                // Result fields are loaded first and source fields matched to them by name.
                // OBJECTID is not in the list, and OTHER has no source, so its index is -1.
                var same = new FieldCopyer();
                same.LoadFieldsFromRezult(ref dst);
                same.LoadFieldsFromSource(ref src);
                Assert.Equal(new[] { "NAME", "AREA", "OTHER" }, same.Fields.Select(f => f.RezultFieldName));
                Assert.Equal(-1, same.Fields[2].SourceFieldIndex);
                same.CopyFields(from, ref to, ref m);
                Assert.Equal("Lot", Val(to, "NAME"));
                Assert.Equal(2.5, Val(to, "AREA"));
                // OTHER keeps the "42" from the first copy, because a field without a source is
                // left alone.
                Assert.Equal("42", Val(to, "OTHER"));

                // Indexes count OBJECTID as 0, so EXTRA is 3; a name the class lacks maps to -1.
                var index = FieldHelper.FieldIndexDictionary((IObjectClass)src, "EXTRA", "NOPE");
                Assert.Equal(3, index["EXTRA"]);
                Assert.Equal(-1, index["NOPE"]);
                // Fields 1 and 3 are joined with the separator. Splitting writes the parts back to
                // fields 1 and 3 of the target, which are NAME and OTHER there.
                Assert.Equal("Lot;42", FieldHelper.FieldsToString(from, ';', 1, 3));
                FieldHelper.StringToFields("Lot2;7", to, ';', m, 1, 3);
                Assert.Equal("Lot2", Val(to, "NAME"));
                Assert.Equal("7", Val(to, "OTHER"));
                // An empty first value keeps its place.
                IRow blank = Put(src.CreateRow(), "EXTRA", 5);
                // The null NAME becomes an empty first part (";5"), so the 5 still reaches OTHER,
                // and NAME is set to "" rather than null.
                FieldHelper.StringToFields(FieldHelper.FieldsToString(blank, ';', 1, 3), to, ';', m, 1, 3);
                Assert.Equal("", Val(to, "NAME"));
                Assert.Equal("5", Val(to, "OTHER"));
                // The list starts with OBJECTID and keeps the table's field order.
                Assert.Equal("OBJECTID,NAME,AREA,OTHER", FieldHelper.FieldNamesToString((IObjectClass)dst, ","));
            }
        }

        [Fact]
        public void ParamEnum_stops_after_the_last_parameter_in_a_MoveNext_loop()
        {
            var parameters = new ESRI.ArcGIS.esriSystem.ArrayClass();
            foreach (var name in new[] { "a", "b", "c" }) parameters.Add(new ESRI.ArcGIS.Geoprocessing.GPParameterClass { Name = name });
            var names = new List<string>();
            using (var e = new ParamEnum(parameters))
            {
                while (e.MoveNext() && names.Count < 5) names.Add(((ESRI.ArcGIS.Geoprocessing.IGPParameter)e.Current)?.Name);
            }
            Assert.Equal(new[] { "a", "b", "c" }, names);
        }

        [Fact]
        public void GeometryTools_search_feature_classes()
        {
            using (var gdb = new TempGdb())
            {
                var parcels = (IFeatureClass)gdb.Table("parcels", esriGeometryType.esriGeometryPolygon, F("NAME"));
                // a covers x 0 to 10 and b covers x 8 to 18. The query square from 5 to 15
                // overlaps a by 50 and b by 70.
                int a = Add(parcels, Square(0, 0, 10), "NAME", "a").OID;
                int b = Add(parcels, Square(8, 0, 10), "NAME", "b").OID;
                Add(parcels, Square(100, 100, 10), "NAME", "c");
                IGPMessages m = new GPMessagesClass();

                // The largest overlap (b: 70 of 100) that passes the percentage.
                Assert.Equal(b, GeometryTools.FindFeatureInterect(Square(5, 0, 10), 0, parcels, 60, m).OID);
                // A point matches the polygon it lies in.
                Assert.Equal(a, GeometryTools.FindFeatureInterect(Pt(2, 2), 0, parcels, 0, m).OID);
                // At 80%, neither overlap passes, so the result is null.
                Assert.Null(GeometryTools.FindFeatureInterect(Square(5, 0, 10), 0, parcels, 80, m));

                FunctionRezultInfo r = null;
                // r starts as null and is filled by the call; RecCount matches the two ids found.
                Assert.Equal(new[] { a, b }, GeometryTools.FindAllIntersectIds(Square(5, 0, 10), 0, parcels, ref r));
                Assert.Equal(2, r.RecCount);
                Assert.Equal(new[] { b }, GeometryTools.FindAllIntersectIds(Square(5, 0, 10), 0, parcels, ref r, "", 60));
                Assert.Equal(new[] { a }, GeometryTools.FindAllIntersectIds(Square(5, 0, 10), 0, parcels, ref r, "NAME = 'a'"));
                // A search that finds nothing gives null, not an empty array.
                Assert.Null(GeometryTools.FindAllIntersectIds(Square(20, 0, 2), 0, parcels, ref r));
                // The trailing arguments let a square starting at x 20, which is 2 units past b's
                // edge at 18, still find b but not a.
                Assert.Equal(new[] { b }, GeometryTools.FindAllIntersectIds(Square(20, 0, 2), 0, parcels, ref r, "", 0, 1e16, true, 5));

                var roads = (IFeatureClass)gdb.Table("roads", esriGeometryType.esriGeometryPolyline, F("NAME"));
                Add(roads, Line(0, 0, 100, 0), "NAME", "a");
                Add(roads, Line(0, 14, 100, 14), "NAME", "b");
                Add(roads, Line(0, 30, 100, 30), "NAME", "c");
                var pts = (IFeatureClass)gdb.Table("pts", esriGeometryType.esriGeometryPoint);
                var source = Add(pts, Pt(50, 8));

                IPoint at;
                // The point (50,8) lies 8 from road a, 6 from b and 22 from c, so b is nearest
                // within 10. The returned point is (50,14), shifted by X0 and Y0 as the builders
                // place shapes.
                Assert.Equal("b", Val(GeometryTools.FindFeatureNearest(source, roads, 10, m, "", out at), "NAME"));
                Assert.Equal(X0 + 50, at.X, 6);
                Assert.Equal(Y0 + 14, at.Y, 6);
                Assert.Equal("a", Val(GeometryTools.FindFeatureNearest(source, roads, 10, m, "NAME <> 'b'", out at), "NAME"));
                Assert.Equal(Y0, at.Y, 6);
                // Within 3, no road is reached, so both the feature and the point come back null.
                Assert.Null(GeometryTools.FindFeatureNearest(source, roads, 3, m, "", out at));
                Assert.Null(at);

                // A point on a road matches it; a multipoint is measured from its nearest point.
                Assert.Equal("a", Val(GeometryTools.FindFeatureInterect(Pt(50, 0), 0, roads, 0, m), "NAME"));
                var multi = Add((IFeatureClass)gdb.Table("mpts", esriGeometryType.esriGeometryMultipoint), Shape(new MultipointClass(), 80, 40, 50, 8));
                // The multipoint's vertex (50,8) is 6 from b, nearer than (80,40) is to c, so b
                // and the same point result.
                Assert.Equal("b", Val(GeometryTools.FindFeatureNearest(multi, roads, 10, m, "", out at), "NAME"));
                Assert.Equal(X0 + 50, at.X, 6);
                Assert.Equal(Y0 + 14, at.Y, 6);
            }
        }

        [Fact]
        public void TableSort_orders_by_two_fields_and_Split_makes_two_new_features()
        {
            using (var gdb = new TempGdb())
            {
                var t = gdb.Table("sorted", NoShape, F("A"), F("B", Int));
                var values = new[] { Tuple.Create("b", 1), Tuple.Create("a", 2), Tuple.Create("a", 1), Tuple.Create("b", 0), Tuple.Create("c", -1) };
                foreach (var v in values) Put(t.CreateRow(), "A", v.Item1, "B", v.Item2);
                ITableSort sort = new TableSortClass { Fields = "A, B", Table = t, QueryFilter = new QueryFilterClass { WhereClause = "B >= 0" } };
                sort.set_Ascending("A", true);
                sort.set_Ascending("B", false);
                // The filter drops ("c", -1); A ascends and B descends within each A, giving a2 a1
                // b1 b0.
                sort.Sort(null);
                Assert.Equal("a2 a1 b1 b0", string.Join(" ", Rows(sort.Rows).Select(r => Val(r, "A") + "" + Val(r, "B"))));

                var roads = (IFeatureClass)gdb.Table("roads", esriGeometryType.esriGeometryPolyline, F("NAME"), F("WIDTH", Dbl));
                var road = Add(roads, Line(0, 0, 100, 0), "NAME", "r", "WIDTH", 5.0);
                ((IFeatureEdit2)road).Split(Pt(40, 0));
                var parts = All(roads).ToList();
                Assert.Equal(2, parts.Count);
                Assert.All(parts, p => Assert.True(p.OID != road.OID && "r".Equals(Val(p, "NAME")) && 5.0.Equals(Val(p, "WIDTH"))));
                Assert.Equal(new[] { 40.0, 60.0 }, parts.Select(p => Math.Round(((IPolyline)p.Shape).Length, 6)));
                Assert.Throws<COMException>(() => roads.GetFeature(road.OID));
                Assert.Equal(2, gdb.StoredRows("roads"));
            }
        }
    }
}
